/*
 * Expands field macros in action text, such as ticket default values. Each macro is the configured
 * prefix, a field name and a closing ">", and it is replaced by that field's value from the
 * action's tblDts row. ResolveMacros reads the row once. For each macro found, TransformFieldValue
 * then applies, in order, every tblFieldMacroTransf row registered for that field name, each as
 * either a regex or a literal replacement. Failures are logged, wrapped and rethrown to the
 * caller.
 */
using System;
using System.Text.RegularExpressions;

using ADODB;

using MqCenUtilsNET;
using MqCenX20;
using MqDBTools404;
using MqSQL10;
using MqUtilsNET;

namespace MqHRITActionExec
{
    public class MqMacroHelper
    {
        #region private members

        private CMqMacroCollection macroCollection;

        private struct MqFieldMacro
        {
            public string fieldName;
            public MqParserItem parserItem;
            public int fieldId;

            public MqFieldMacro(string fieldName, MqParserItem parserItem, int fieldId)
            {
                this.fieldName = fieldName;
                this.parserItem = parserItem;
                this.fieldId = fieldId;
            }
        }

        /// <summary>
        /// These values match the numbers stored in the transformation-type column. A row with any
        /// other number leaves the value unchanged.
        /// </summary>
        private enum transformationType { Regex = 1, Text };

        private static bool IsNumeric(string stringToTest)
        {
            int result;

            return int.TryParse(stringToTest, out result);
        }

        /// <summary>
        /// Looks a column up by name in the current row. An unknown field name raises an error,
        /// which is logged, wrapped and rethrown, so one bad macro aborts the whole ResolveMacros
        /// call.
        /// </summary>
        private object GetFieldValue(Recordset record, object fieldName)
        {
            try
            {
                return record.Fields[fieldName].Value;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// The match ignores case, and the replacement text may use .NET substitutions such as $1,
        /// which refer to groups in the pattern.
        /// </summary>
        private string TagReplacementRegex(string text, string Transformation, string TextToReplace)
        {

            text = Regex.Replace(text, Transformation, TextToReplace, RegexOptions.IgnoreCase);

            return text;
        }

        /// <summary>
        /// A literal, case-sensitive replacement of every occurrence.
        /// </summary>
        private string TagReplacement(string text, string Transformation, string TextToReplace)
        {
            text = text.Replace(Transformation, TextToReplace);
            return text;
        }

        /// <summary>
        /// Applies the rows of tblFieldMacroTransf that name the field to its value.
        /// </summary>
        private string TransformFieldValue(Connection conn, string fieldName, string value)
        {
            // Single quotes in the field name are doubled so that the name can sit inside a SQL
            // string literal.
            object recAffected = null;
            string sql = string.Format(Constants.SQL_SELECT_FROM_WHERE_EQUAL, Constants.SQL_ALL, MqCenUtils.BracketString(Constants.TBL_FIELD_MACRO_TRANSF),
                                       MqCenUtils.BracketString(Constants.FLD_FIELD_TYPE), "'" + fieldName.Replace("'", "''") + "'");
            Recordset rs = conn.Execute(sql, out recAffected, (int)CommandTypeEnum.adCmdText);
            while (!rs.EOF)
            {
                string transformation = MqCenUtils.IfNull(rs.Fields[Constants.FLD_TRANSFORMATION]);
                string textToReplace = MqCenUtils.IfNull(rs.Fields[Constants.FLD_TEXT_TO_REPLACE]);
                int transfType = MqCenUtils.IfNullL(rs.Fields[Constants.FLD_TRANSFTYPE]);
                // Rows are applied one after another, each to the output of the previous one. For
                // example, with value "a-b", a text row replacing "-" with "_" and then a regex
                // row replacing "^a" with "x" give "x_b".
                if (transfType == (int)transformationType.Regex)
                    value = TagReplacementRegex(value, transformation, textToReplace);
                else if (transfType == (int)transformationType.Text)
                    value = TagReplacement(value, transformation, textToReplace);
                rs.MoveNext();
            }
            rs.Close();
            return value;
        }

        #endregion

        /// <summary>
        /// Replaces each field macro of the text with that field of the record, transformed by tblFieldMacroTransf.
        /// </summary>
        public string ResolveMacros(string text, bool isHTML, int actionID, CMqProject project, IMqCenApp cenApp)
        {
            try
            {
                // Null text, or text with no macro prefix, is returned unchanged without opening a
                // connection.
                int start = (text == null) ? -1 : text.IndexOf(Constants.MQ_FIELD_MACRO_PREFIX);
                if (start < 0)
                    return text;

                CMqDataStore actionsDB = MqCenUtils.GetDataStore(project.GetAllDataStores(), cenDataStoreType.cenDataStoreRecord);
                cenDSConnectionReturnEnum reqType = cenDSConnectionReturnEnum.cenDSADODB;
                Connection conn = actionsDB.GetConnection(ref reqType);
                object recAffected = null;
                // The action's row is fetched once and shared by every macro in the text. If no
                // row exists, every macro resolves to an empty string before the transformations
                // run.
                Recordset record = conn.Execute(string.Format(Constants.SQL_SELECT_FROM_WHERE_EQUAL, Constants.SQL_ALL, "[tblDts]", "[nID]", actionID), out recAffected, (int)CommandTypeEnum.adCmdText);

                while (start >= 0)
                {
                    // A macro ends at the first ">" after its prefix. If the prefix is never
                    // closed, the loop stops and that remaining text is left as it is.
                    int end = text.IndexOf(">", start);
                    if (end < 0)
                        break;
                    // The field name is the text between the end of the prefix and the ">". For
                    // prefix P, the text "Hi P" + "Name>!" gives the field name "Name".
                    string fieldName = text.Substring(start + Constants.MQ_FIELD_MACRO_PREFIX.Length, end - start - Constants.MQ_FIELD_MACRO_PREFIX.Length);
                    string value = record.EOF ? "" : MqCenUtils.IfNull(GetFieldValue(record, fieldName));
                    value = TransformFieldValue(conn, fieldName, value);
                    text = text.Substring(0, start) + value + text.Substring(end + 1);
                    // The search resumes after the inserted value, so a value that itself contains
                    // the prefix is not expanded again.
                    start = text.IndexOf(Constants.MQ_FIELD_MACRO_PREFIX, start + value.Length);
                }
                record.Close();
                return text;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }
        public MqMacroHelper()
        { }
    }
}
