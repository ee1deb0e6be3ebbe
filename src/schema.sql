-- The tables of every SQLite file of a server folder: system.db (the app's projects, data stores, settings
-- and users) and each project's record store (its records in tblDts, with the tables beside them).
-- Dates are 'yyyy-MM-dd', times 'HH:mm:ss', date-times 'yyyy-MM-dd HH:mm:ss'; a choice field holds its text.

CREATE TABLE IF NOT EXISTS tblProjects (nID INTEGER PRIMARY KEY, tName TEXT);
CREATE TABLE IF NOT EXISTS tblDataStores (nProjectID INTEGER, nType INTEGER, tFile TEXT);
CREATE TABLE IF NOT EXISTS tblSettings (nID INTEGER PRIMARY KEY, tValue TEXT);

CREATE TABLE IF NOT EXISTS tblUser (nID INTEGER PRIMARY KEY, tName TEXT, Employment_Status INTEGER, Job_Position INTEGER,
    Job_Title INTEGER, Department INTEGER, Unit INTEGER, End_Date TEXT, End_Time TEXT);
CREATE TABLE IF NOT EXISTS tblUser_Employment (nID INTEGER, Employment_Status INTEGER, Job_Position INTEGER,
    Job_Title INTEGER, Department INTEGER, Unit INTEGER, End_Date TEXT, End_Time TEXT);
CREATE TABLE IF NOT EXISTS tblLDAP (nID INTEGER PRIMARY KEY, tHost TEXT, tUserName TEXT, tPassword TEXT);
CREATE TABLE IF NOT EXISTS tblGroups (nID INTEGER PRIMARY KEY, tName TEXT);
CREATE TABLE IF NOT EXISTS tblUserGroups (nUserID INTEGER, nGroupID INTEGER);

CREATE TABLE IF NOT EXISTS tblDtsFields (nID INTEGER PRIMARY KEY, tName TEXT);
INSERT OR IGNORE INTO tblDtsFields (nID, tName) VALUES (21, 'nSubstateID'), (627, 'mDescription'), (835, 'Action_Started'),
    (836, 'Voters_ID1'), (837, 'Voters_ID2'), (838, 'Voters_ID3'), (862, 'tBriefDescription');

CREATE TABLE IF NOT EXISTS tblDts (
    nID INTEGER PRIMARY KEY, nUsageType INTEGER, nStateID TEXT, nSubstateID INTEGER, nUserID INTEGER,
    Summary TEXT, Comments TEXT, mDescription TEXT, tBriefDescription TEXT, dLastUpdateDate TEXT, dUpdateTime TEXT,
    -- actions
    Action_Type INTEGER, Action_Task INTEGER, Event_Type INTEGER, Employee_ID INTEGER, Related_Resource INTEGER,
    Previous_Action INTEGER, Earliest_Start_Date TEXT, Action_Started INTEGER, Command TEXT, Ticket_Default_Values TEXT,
    Email_To TEXT, Email_From TEXT, Email_Cc TEXT, Email_Subject TEXT, Email_Body TEXT, Email_Body_Is_HTML INTEGER,
    LDAP_Domain INTEGER, AD_User_Name TEXT, AD_Password TEXT, AD_OU TEXT, AD_Group TEXT, AD_First_Name TEXT,
    AD_Last_Name TEXT, AD_Home_Directory TEXT, Voters_ID1 TEXT, Voters_ID2 TEXT, Voters_ID3 TEXT, Asset_Request_ID INTEGER,
    -- resources
    Status INTEGER, Role_ID INTEGER, Number_Requested INTEGER, Visible_Request_Fields TEXT, Asset_Sub_Status INTEGER,
    Related_Bulk_Asset INTEGER, Quantity INTEGER, Line_Item_Total REAL, Maximum_Quantity INTEGER, Current_Quantity INTEGER,
    Total_Allocated INTEGER, Total_Purchased INTEGER, Total_Costs_Over_Time TEXT, Average_Total_Cost_Per_Unit TEXT,
    Amount_to_Order INTEGER);

CREATE TABLE IF NOT EXISTS tblActionExec (nID INTEGER PRIMARY KEY, nActionID INTEGER, nStatus INTEGER, dStart TEXT, dEnd TEXT,
    nTicketID INTEGER, tTicketState TEXT, tTicketOwner TEXT);
CREATE TABLE IF NOT EXISTS tblMailQueue (nID INTEGER PRIMARY KEY, tFrom TEXT, tRecipients TEXT, mCC TEXT, tSubject TEXT,
    mBodyText TEXT, mAttachments TEXT, bHTMLBody INTEGER, tReplyTo TEXT, nMessageID INTEGER, bRequireReceipt INTEGER);
CREATE TABLE IF NOT EXISTS tblFieldMacroTransf (nID INTEGER PRIMARY KEY, tFieldType TEXT, mTextToReplace TEXT,
    mTransformation TEXT, nTranfType INTEGER);
CREATE TABLE IF NOT EXISTS tblFulfillment (nID INTEGER, nRelID INTEGER);
CREATE TABLE IF NOT EXISTS tblAssetPurch (nID INTEGER, nRelID INTEGER);
