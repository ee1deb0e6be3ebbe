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

        private enum fieldtype { Regex = 1, Text };

        private static bool IsNumeric(string stringToTest)
        {
            int result;

            return int.TryParse(stringToTest, out result);
        }

        private object GetFieldValue(Recordset _issue, object fieldName)
        {
            try
            {
                return (object)_issue.Fields[fieldName].Value;
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        private string TagReplacementRegex(string text, string Transformation, string TextToReplace)
        {

            text = Regex.Replace(text, Transformation, TextToReplace, RegexOptions.IgnoreCase);

            return text;
        }

        private string TagReplacement(string text, string Transformation, string TextToReplace)
        {
            text = text.Replace(Transformation, TextToReplace);
            return text;
        }

        
        
        #endregion
        public MqMacroHelper()
        { }
    }
}
