-- Schema of the SQL Server stand-in, run into SQLite at every start. Batches end at a line holding only GO.
-- CREATE TYPE name AS TABLE (...) records a table type; CREATE PROCEDURE name AS keeps the SQLite statements after
-- AS as the body of that procedure; every other batch runs once. A result set of one column named like an output
-- parameter (AS [@iResult]) sets that parameter.

-- Users: HRMS and Max both log in here.
PRAGMA foreign_keys = ON;
CREATE TABLE m_User (iUserId INTEGER PRIMARY KEY, sLoginName TEXT UNIQUE, sPassword TEXT, sName TEXT, iEmployee INTEGER, iRole INTEGER);
INSERT INTO m_User VALUES (1, 'admin', 'admin@123', 'Administrator', 1, 1);
INSERT INTO m_User VALUES (2, 'jthomas', 'jt@2024', 'John Thomas', 2, 2);
GO
CREATE PROCEDURE xsp_s_UserLogin AS
SELECT iUserId, sLoginName, sName, iEmployee, iRole FROM m_User WHERE sLoginName = @sLoginName AND sPassword = @sPassword;
GO

-- HRMS: employees, holidays, weekly offs, leave types and applications, menu.
CREATE TABLE m_Employee (iEmployeeId INTEGER PRIMARY KEY, sCode TEXT, sName TEXT, sDesignation TEXT, sEmail TEXT, sMob TEXT);
INSERT INTO m_Employee VALUES (1, 'E001', 'Administrator', 'HR Manager', 'admin@caltario.example', '9000000001');
INSERT INTO m_Employee VALUES (2, 'E002', 'John Thomas', 'Accountant', 'john@caltario.example', '9000000002');
INSERT INTO m_Employee VALUES (3, 'E003', 'Mary Paul', 'Store Keeper', 'mary@caltario.example', '9000000003');
INSERT INTO m_User VALUES (3, 'mpaul', 'mp@2024', 'Mary Paul', 3, 2);
CREATE TABLE m_PublicHoliday (iDate INTEGER PRIMARY KEY, sName TEXT, sDate TEXT, iUser INTEGER);
CREATE TABLE c_WeeklyOff (iSINo INTEGER PRIMARY KEY, sDay TEXT, fDay REAL);
INSERT INTO c_WeeklyOff VALUES (1, 'Sunday', 1);
CREATE TABLE m_LeaveType (iLeaveTypeId INTEGER PRIMARY KEY, sCode TEXT, sName TEXT);
INSERT INTO m_LeaveType VALUES (1, 'CL', 'Casual Leave');
INSERT INTO m_LeaveType VALUES (2, 'SL', 'Sick Leave');
INSERT INTO m_LeaveType VALUES (3, 'EL', 'Earned Leave');
CREATE TABLE t_LeaveApplication (iTransId INTEGER PRIMARY KEY, iEmployee INTEGER, iLeaveType INTEGER, sReason TEXT, sFromDate TEXT,
    sToDate TEXT, fNoOfDays REAL, sTelephone TEXT, sMob TEXT, sEmail TEXT, sFileName TEXT, iUser INTEGER, CreatedDate TEXT,
    iAuth INTEGER DEFAULT 0, sRemarks TEXT, iAuthUser INTEGER);
CREATE TABLE t_LeaveApplicationDetails (iTransId INTEGER, sDate TEXT, iHalfDay INTEGER, iType INTEGER);
CREATE TABLE s_Menu (iMenuId INTEGER PRIMARY KEY, sMenu TEXT, sUrl TEXT, iParent INTEGER, iOrder INTEGER);
INSERT INTO s_Menu VALUES (1, 'Masters', '', 0, 1);
INSERT INTO s_Menu VALUES (2, 'Public Holidays', 'holidays', 1, 1);
INSERT INTO s_Menu VALUES (3, 'Weekly Offs', 'weeklyoffs', 1, 2);
INSERT INTO s_Menu VALUES (4, 'Leave Application', 'leave', 0, 2);
INSERT INTO s_Menu VALUES (5, 'Leave Approval', 'leaveapproval', 4, 1);
INSERT INTO s_Menu VALUES (6, 'Chat', 'chat', 0, 3);
GO
CREATE TYPE type_t_LeaveApplicationDetails AS TABLE (sDate nvarchar(20), iHalfDay int, iType int)
GO
CREATE PROCEDURE xsp_m_GetEmployeeDetails AS
SELECT e.* FROM m_Employee e JOIN m_User u ON u.iEmployee = e.iEmployeeId WHERE u.iUserId = @iUserId;
GO
CREATE PROCEDURE xSp_m_PHolidays AS
INSERT OR REPLACE INTO m_PublicHoliday (iDate, sName, sDate, iUser) VALUES (CAST(strftime('%Y%m%d', @sDate) AS INTEGER), @sName, date(@sDate), @iUser);
SELECT CAST(strftime('%Y%m%d', @sDate) AS INTEGER) AS [@iResult];
GO
CREATE PROCEDURE xsp_m_GetPHolidays AS
SELECT iDate, sName, sDate FROM m_PublicHoliday WHERE iDate / 10000 = @iYear ORDER BY iDate;
GO
CREATE PROCEDURE xsp_m_GetPHolidays_Date AS
SELECT iDate, sName, sDate FROM m_PublicHoliday WHERE sDate BETWEEN date(@sFDate) AND date(@sTDate) ORDER BY iDate;
GO
CREATE PROCEDURE xSp_m_PHolidays_Del AS
DELETE FROM m_PublicHoliday WHERE iDate = @iDate;
SELECT changes() AS [@iResult];
GO
CREATE PROCEDURE xSp_c_GetWeeklyOff AS
SELECT iSINo, sDay, fDay FROM c_WeeklyOff ORDER BY iSINo;
GO
CREATE PROCEDURE xsp_c_PWeeklyOff AS
INSERT OR REPLACE INTO c_WeeklyOff (iSINo, sDay, fDay) VALUES (@iSINo, @sDay, CAST(@fDay AS REAL));
SELECT @iSINo AS [@iResult];
GO
CREATE PROCEDURE xsp_c_WeeklyOff_Del AS
DELETE FROM c_WeeklyOff WHERE iSINo = @iSINo;
SELECT changes() AS [@iResult];
GO
CREATE PROCEDURE xsp_m_GetLeaveType AS
SELECT iLeaveTypeId, sCode, sName FROM m_LeaveType ORDER BY iLeaveTypeId;
GO
CREATE PROCEDURE xsp_t_LeaveApplication AS
INSERT INTO t_LeaveApplication (iEmployee, iLeaveType, sReason, sFromDate, sToDate, fNoOfDays, sTelephone, sMob, sEmail, sFileName, iUser, CreatedDate)
    SELECT @iEmployee, @iLeaveType, @sReason, @sFromDate, @sToDate, @fNoOfDays, @sTelephone, @sMob, @sEmail, @sFileName, @iUser, datetime('now', 'localtime')
    WHERE @iTransId = 0;
UPDATE t_LeaveApplication SET iEmployee = @iEmployee, iLeaveType = @iLeaveType, sReason = @sReason, sFromDate = @sFromDate, sToDate = @sToDate,
    fNoOfDays = @fNoOfDays, sTelephone = @sTelephone, sMob = @sMob, sEmail = @sEmail, sFileName = @sFileName, iUser = @iUser
    WHERE iTransId = @iTransId AND @iTransId <> 0;
DELETE FROM t_LeaveApplicationDetails WHERE iTransId = @iTransId;
INSERT INTO t_LeaveApplicationDetails (iTransId, sDate, iHalfDay, iType)
    SELECT a.iTransId, d.sDate, d.iHalfDay, d.iType FROM type_t_LeaveApplicationDetails d
    JOIN t_LeaveApplication a ON a.iTransId = CASE WHEN @iTransId = 0 THEN (SELECT MAX(iTransId) FROM t_LeaveApplication) ELSE @iTransId END;
SELECT COALESCE((SELECT iTransId FROM t_LeaveApplication WHERE iTransId = CASE WHEN @iTransId = 0 THEN (SELECT MAX(iTransId) FROM t_LeaveApplication) ELSE @iTransId END), 0) AS [@iResult];
GO
CREATE PROCEDURE xsp_t_LeaveApplication_Del AS
DELETE FROM t_LeaveApplicationDetails WHERE iTransId = @iTransId;
DELETE FROM t_LeaveApplication WHERE iTransId = @iTransId;
SELECT changes() AS [@iResult];
GO
CREATE PROCEDURE xSp_t_GetLeaveApplication AS
SELECT a.*, t.sName AS sLeaveType FROM t_LeaveApplication a LEFT JOIN m_LeaveType t ON t.iLeaveTypeId = a.iLeaveType
    WHERE a.iTransId = @iTransId OR (@iTransId = 0 AND a.iEmployee = @iEmployee AND CAST(strftime('%Y', a.sFromDate) AS INTEGER) = @iYear) ORDER BY a.iTransId;
SELECT d.* FROM t_LeaveApplicationDetails d JOIN t_LeaveApplication a ON a.iTransId = d.iTransId
    WHERE a.iTransId = @iTransId OR (@iTransId = 0 AND a.iEmployee = @iEmployee AND CAST(strftime('%Y', a.sFromDate) AS INTEGER) = @iYear) ORDER BY d.iTransId, d.sDate;
GO
CREATE PROCEDURE xSp_t_GetLeaveApplication_Pend AS
SELECT a.iTransId, a.iEmployee, e.sName AS sEmployee, t.sName AS sLeaveType, a.sReason, a.sFromDate, a.sToDate, a.fNoOfDays
    FROM t_LeaveApplication a LEFT JOIN m_Employee e ON e.iEmployeeId = a.iEmployee LEFT JOIN m_LeaveType t ON t.iLeaveTypeId = a.iLeaveType
    WHERE a.iAuth = 0 ORDER BY a.iTransId;
GO
CREATE PROCEDURE xsp_t_LeaveApplicationAuth AS
UPDATE t_LeaveApplication SET iAuth = @iAuth, sRemarks = @sRemarks, iAuthUser = @iUser WHERE iTransId = @iTransId AND iAuth = 0;
SELECT CASE WHEN changes() > 0 THEN @iTransId ELSE 0 END AS [@iResult];
GO
CREATE PROCEDURE xsp_s_Menu AS
SELECT iMenuId, sMenu, sUrl, iParent, iOrder FROM s_Menu ORDER BY iParent, iOrder;
GO

-- Chat: iType 1 a person (iTo a user), 2 a group (iTo a group).
CREATE TABLE t_Chat (iId INTEGER PRIMARY KEY, iFrom INTEGER, iTo INTEGER, sMessage TEXT, iType INTEGER, sTime TEXT, iRead INTEGER DEFAULT 0);
CREATE TABLE m_ChatGroup (iGroupId INTEGER PRIMARY KEY, sName TEXT);
CREATE TABLE m_ChatGroupMember (iGroupId INTEGER, iUser INTEGER);
INSERT INTO m_ChatGroup VALUES (1, 'HR Team');
INSERT INTO m_ChatGroupMember VALUES (1, 1);
INSERT INTO m_ChatGroupMember VALUES (1, 2);
INSERT INTO m_ChatGroupMember VALUES (1, 3);
GO
CREATE TYPE type_t_GroupDetails AS TABLE (iGroupId int, iMaxId int)
GO
CREATE PROCEDURE xsp_t_Ins_Chat AS
INSERT INTO t_Chat (iFrom, iTo, sMessage, iType, sTime) VALUES (@iFrom, @iTo, @sMessage, @iType, @sTime);
SELECT last_insert_rowid() AS [@iResult];
GO
CREATE PROCEDURE xsp_t_GetChatDetails AS
SELECT c.iId, c.iFrom, u.sName AS sFrom, c.iTo, c.iType, c.sMessage, c.sTime, c.iRead FROM t_Chat c LEFT JOIN m_User u ON u.iUserId = c.iFrom
    WHERE c.iType = @iType AND c.sMessage LIKE '%' || @sSearch || '%'
    AND ((@iType = 1 AND ((c.iFrom = @iFrom AND c.iTo = @iTo) OR (c.iFrom = @iTo AND c.iTo = @iFrom))) OR (@iType = 2 AND c.iTo = @iTo))
    ORDER BY c.iId DESC LIMIT @iDisplayLength OFFSET @iDisplayStart;
GO
CREATE PROCEDURE xsp_t_GetChatSummary AS
WITH conv AS (
    SELECT 1 AS iType, CASE WHEN iFrom = @iUser THEN iTo ELSE iFrom END AS iWith, MAX(iId) AS iMaxId, SUM(iTo = @iUser AND iRead = 0) AS iUnread
        FROM t_Chat WHERE iType = 1 AND (iFrom = @iUser OR iTo = @iUser) GROUP BY 2
    UNION ALL
    SELECT 2, c.iTo, MAX(c.iId), SUM(c.iFrom <> @iUser AND c.iId > COALESCE(g.iMaxId, 0))
        FROM t_Chat c JOIN m_ChatGroupMember m ON m.iGroupId = c.iTo AND m.iUser = @iUser LEFT JOIN type_t_GroupDetails g ON g.iGroupId = c.iTo
        WHERE c.iType = 2 GROUP BY c.iTo)
SELECT conv.iType, conv.iWith, COALESCE(u.sName, g.sName) AS sName, c.sMessage, c.sTime, conv.iMaxId, conv.iUnread
    FROM conv JOIN t_Chat c ON c.iId = conv.iMaxId
    LEFT JOIN m_User u ON conv.iType = 1 AND u.iUserId = conv.iWith LEFT JOIN m_ChatGroup g ON conv.iType = 2 AND g.iGroupId = conv.iWith
    WHERE COALESCE(u.sName, g.sName) LIKE '%' || @sSearch || '%'
    ORDER BY conv.iMaxId DESC LIMIT @iDisplayLength OFFSET @iDisplayStart;
GO
CREATE PROCEDURE xsp_t_GetNotification AS
SELECT c.iId, c.iFrom, u.sName AS sFrom, c.iTo, c.iType, c.sMessage, c.sTime FROM t_Chat c
    LEFT JOIN m_User u ON u.iUserId = c.iFrom LEFT JOIN type_t_GroupDetails g ON c.iType = 2 AND g.iGroupId = c.iTo
    WHERE (c.iType = 1 AND c.iTo = @iUser AND c.iRead = 0)
    OR (c.iType = 2 AND c.iFrom <> @iUser AND c.iTo IN (SELECT iGroupId FROM m_ChatGroupMember WHERE iUser = @iUser) AND c.iId > COALESCE(g.iMaxId, 0))
    ORDER BY c.iId;
GO
CREATE PROCEDURE xsp_t_UpdateNotificationStatus AS
UPDATE t_Chat SET iRead = 1 WHERE iType = @iType AND iFrom = @iFrom AND iTo = @iTo AND iId <= @iMaxId AND iRead = 0;
GO
CREATE PROCEDURE xsp_t_GetChatList AS
SELECT 1 AS iType, iUserId AS iId, sName FROM m_User WHERE iUserId <> @iUser AND sName LIKE '%' || @sSearch || '%'
UNION ALL
SELECT 2, g.iGroupId, g.sName FROM m_ChatGroup g JOIN m_ChatGroupMember m ON m.iGroupId = g.iGroupId AND m.iUser = @iUser
    WHERE g.sName LIKE '%' || @sSearch || '%'
ORDER BY 1, 3;
GO
CREATE PROCEDURE xsp_t_GroupEmployeeList AS
SELECT u.iUserId, u.sName FROM m_ChatGroupMember m JOIN m_User u ON u.iUserId = m.iUser WHERE m.iGroupId = @iId ORDER BY u.sName;
GO

-- Max setup: document types (iStockSign: how batch rows move stock; iBill: a bill that payments and receipts adjust),
-- their fields, input variables, layouts, tags, settings and menu.
CREATE TABLE m_DocType (iDocType INTEGER PRIMARY KEY, sName TEXT, iStockSign INTEGER, iBill INTEGER);
INSERT INTO m_DocType VALUES (1, 'Journal', 0, 0);
INSERT INTO m_DocType VALUES (2150, 'Purchase Invoice', 1, 1);
INSERT INTO m_DocType VALUES (3, 'Sales Invoice', -1, 1);
INSERT INTO m_DocType VALUES (4010, 'Payment', 0, 0);
INSERT INTO m_DocType VALUES (6010, 'Bank Payment', 0, 0);
INSERT INTO m_DocType VALUES (5010, 'Receipt', 0, 0);
INSERT INTO m_DocType VALUES (7010, 'Opening Stock', 1, 0);
INSERT INTO m_DocType VALUES (8010, 'Stock Issue', -1, 0);
INSERT INTO m_DocType VALUES (9010, 'Stock Receipt', 1, 0);
CREATE TABLE m_Field (iDocType INTEGER, iPosition INTEGER, sFieldName TEXT, sCaption TEXT, iOrder INTEGER);
INSERT INTO m_Field VALUES (2150, 1, 'sDocNo', 'Invoice No', 1);
INSERT INTO m_Field VALUES (2150, 1, 'sDate', 'Date', 2);
INSERT INTO m_Field VALUES (2150, 1, 'iCustomer', 'Supplier', 3);
INSERT INTO m_Field VALUES (2150, 2, 'iProduct', 'Product', 1);
INSERT INTO m_Field VALUES (2150, 2, 'fQty', 'Quantity', 2);
INSERT INTO m_Field VALUES (2150, 2, 'fRate', 'Rate', 3);
INSERT INTO m_Field VALUES (2150, 2, 'fGross', 'Gross', 4);
CREATE TABLE m_InvVariable (iInputId INTEGER PRIMARY KEY, iDocType INTEGER, sName TEXT, fDefault REAL);
INSERT INTO m_InvVariable VALUES (1, 2150, 'VAT %', 5);
INSERT INTO m_InvVariable VALUES (2, 2150, 'Discount %', 0);
CREATE TABLE m_Layout (iDocType INTEGER, sSection TEXT, sFieldName TEXT, iWidth INTEGER, iOrder INTEGER);
INSERT INTO m_Layout VALUES (2150, 'Header', 'sDocNo', 120, 1);
INSERT INTO m_Layout VALUES (2150, 'Body', 'iProduct', 240, 1);
CREATE TABLE m_Tag (iTag INTEGER PRIMARY KEY, sName TEXT);
INSERT INTO m_Tag VALUES (1, 'Account');
INSERT INTO m_Tag VALUES (2, 'Product');
INSERT INTO m_Tag VALUES (4, 'Currency');
CREATE TABLE m_DocTag (iDocType INTEGER, iTag INTEGER);
INSERT INTO m_DocTag VALUES (2150, 1);
INSERT INTO m_DocTag VALUES (2150, 2);
CREATE TABLE c_Setting (sGroup TEXT, sKey TEXT, sValue TEXT);
INSERT INTO c_Setting VALUES ('Batch', 'BatchEnabled', '1');
INSERT INTO c_Setting VALUES ('RMA', 'SerialNoEnabled', '1');
INSERT INTO c_Setting VALUES ('Decimal', 'Quantity', '3');
INSERT INTO c_Setting VALUES ('Decimal', 'Amount', '2');
CREATE TABLE s_MaxMenu (iMenuId INTEGER PRIMARY KEY, sName TEXT, iDocType INTEGER, iParent INTEGER);
CREATE TABLE s_MaxMenuUser (iUserId INTEGER, iMenuId INTEGER);
INSERT INTO s_MaxMenu VALUES (1, 'Transactions', 0, 0);
INSERT INTO s_MaxMenu VALUES (2, 'Purchase Invoice', 2150, 1);
INSERT INTO s_MaxMenu VALUES (3, 'Sales Invoice', 3, 1);
INSERT INTO s_MaxMenu VALUES (4, 'Receipt', 5010, 1);
INSERT INTO s_MaxMenuUser SELECT 1, iMenuId FROM s_MaxMenu;
INSERT INTO s_MaxMenuUser VALUES (2, 1);
INSERT INTO s_MaxMenuUser VALUES (2, 4);

-- Max masters: accounts (tag 1), products (tag 2) with units, currencies (tag 4) with exchange rates.
CREATE TABLE m_Master (iMasterId INTEGER PRIMARY KEY, iTag INTEGER, sCode TEXT, sName TEXT);
INSERT INTO m_Master VALUES (101, 1, 'AC101', 'Alpha Traders');
INSERT INTO m_Master VALUES (102, 1, 'AC102', 'Beta Stores');
INSERT INTO m_Master VALUES (201, 2, 'PR201', 'Steel Bolt M8');
INSERT INTO m_Master VALUES (202, 2, 'PR202', 'Copper Wire 1mm');
INSERT INTO m_Master VALUES (401, 4, 'USD', 'US Dollar');
INSERT INTO m_Master VALUES (402, 4, 'EUR', 'Euro');
CREATE TABLE m_Unit (iUnitId INTEGER PRIMARY KEY, sName TEXT);
INSERT INTO m_Unit VALUES (1, 'Nos');
INSERT INTO m_Unit VALUES (2, 'Box');
INSERT INTO m_Unit VALUES (3, 'Metre');
CREATE TABLE m_Product (iProductId INTEGER PRIMARY KEY, iUnit INTEGER, fRate REAL, iBatch INTEGER, iSerial INTEGER);
INSERT INTO m_Product VALUES (201, 1, 2.5, 1, 1);
INSERT INTO m_Product VALUES (202, 3, 8.75, 0, 0);
CREATE TABLE m_ProductUnit (iProductId INTEGER, iUnitId INTEGER, fFactor REAL);
INSERT INTO m_ProductUnit VALUES (201, 1, 1);
INSERT INTO m_ProductUnit VALUES (201, 2, 100);
INSERT INTO m_ProductUnit VALUES (202, 3, 1);
CREATE TABLE m_ExchangeRate (iCurrency INTEGER, sDate TEXT, fRate REAL);
INSERT INTO m_ExchangeRate VALUES (401, '2026-01-01', 3.67);
INSERT INTO m_ExchangeRate VALUES (401, '2026-07-01', 3.65);
INSERT INTO m_ExchangeRate VALUES (402, '2026-01-01', 4.02);

-- Max transactions: a header with its body, batch, input, attachment, footer and adjustment rows.
CREATE TABLE t_Trans (iTransId INTEGER PRIMARY KEY, iDocType INTEGER, sDocNo TEXT, sDate TEXT, iCustomer INTEGER, sNarration TEXT, iUser INTEGER, iTag INTEGER);
CREATE TABLE t_TransBody (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, iProduct INTEGER, fQty REAL, fRate REAL, fGross REAL);
CREATE TABLE t_TransBodyBatch (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, iProduct INTEGER, sBatch TEXT, sSerialNo TEXT, fQty REAL);
CREATE TABLE t_TransInputs (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, iInputId INTEGER, fValue REAL);
CREATE TABLE t_TransAttachment (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, sFileName TEXT, sPath TEXT);
CREATE TABLE t_TransFooter (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, sName TEXT, fAmount REAL);
CREATE TABLE t_TransAdjust (iTransId INTEGER REFERENCES t_Trans ON DELETE CASCADE, iRefTransId INTEGER, fAmount REAL);
-- Every family's procedure inserts its header into v_SaveTrans (its body already copied into t_type_TransBody); the
-- trigger saves it: iTransId 0 is new with the next document number of its type, else it replaces that one.
CREATE TABLE s_Saved (iTransId INTEGER, sDocNo TEXT);
CREATE VIEW v_SaveTrans AS SELECT iDocType, iTransId, sDocNo, sDate, iCustomer, sNarration, iUser, iTag FROM t_Trans WHERE 0;
CREATE TEMP TRIGGER tr_SaveTrans INSTEAD OF INSERT ON v_SaveTrans
BEGIN
    DELETE FROM s_Saved;
    INSERT INTO s_Saved SELECT COALESCE(NULLIF(NEW.iTransId, 0), (SELECT COALESCE(MAX(iTransId), 0) + 1 FROM t_Trans)),
        COALESCE((SELECT sDocNo FROM t_Trans WHERE iTransId = NEW.iTransId),
            (SELECT CAST(COALESCE(MAX(CAST(sDocNo AS INTEGER)), 0) + 1 AS TEXT) FROM t_Trans WHERE iDocType = NEW.iDocType));
    DELETE FROM t_Trans WHERE iTransId = (SELECT iTransId FROM s_Saved);
    INSERT INTO t_Trans SELECT iTransId, NEW.iDocType, sDocNo, NEW.sDate, NEW.iCustomer, NEW.sNarration, NEW.iUser, NEW.iTag FROM s_Saved;
    INSERT INTO t_TransBody SELECT s.iTransId, b.iProduct, b.fQty, b.fRate, b.fGross FROM s_Saved s, t_type_TransBody b;
    INSERT INTO t_TransBodyBatch SELECT s.iTransId, b.* FROM s_Saved s, t_type_TransBodyBatch b;
    INSERT INTO t_TransInputs SELECT s.iTransId, i.* FROM s_Saved s, t_type_InvInputs i;
    INSERT INTO t_TransAttachment SELECT s.iTransId, a.* FROM s_Saved s, t_type_Attachment a;
    INSERT INTO t_TransFooter SELECT s.iTransId, f.* FROM s_Saved s, t_type_TransFooter f;
    INSERT INTO t_TransAdjust SELECT s.iTransId, a.* FROM s_Saved s, t_type_TransAdjust a;
END;
GO
CREATE TYPE t_type_Trans AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_Trans_Purchase AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_Trans_Sales AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_Trans_Payment AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_Trans_OpeningStock AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_Trans_Stock AS TABLE (iTransId int, sDocNo nvarchar(50), sDate nvarchar(20), iCustomer int, sNarration nvarchar(500), iUser int, iTag int)
GO
CREATE TYPE t_type_TransBody AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBody_Purchase AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBody_Sales AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBody_Payment AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBody_OpeningStock AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBody_Stock AS TABLE (iTransId int, iProduct int, fQty float, fRate float, fGross float)
GO
CREATE TYPE t_type_TransBodyBatch AS TABLE (iProduct int, sBatch nvarchar(50), sSerialNo nvarchar(50), fQty float)
GO
CREATE TYPE t_type_InvInputs AS TABLE (iInputId int, fValue float)
GO
CREATE TYPE t_type_Attachment AS TABLE (sFileName nvarchar(200), sPath nvarchar(500))
GO
CREATE TYPE t_type_TransFooter AS TABLE (sName nvarchar(100), fAmount float)
GO
CREATE TYPE t_type_TransAdjust AS TABLE (iRefTransId int, fAmount float)
GO
CREATE PROCEDURE xsp_t_Ins_Trans AS
INSERT INTO v_SaveTrans SELECT 1, * FROM t_type_Trans;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_Purchase AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_Purchase;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_Purchase;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_Sales AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_Sales;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_Sales;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_Payment AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_Payment;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_Payment;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_Receipt AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_Receipt;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_Receipt;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_OpeningStock AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_OpeningStock;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_OpeningStock;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_t_Ins_Trans_Stock AS
INSERT INTO t_type_TransBody SELECT * FROM t_type_TransBody_Stock;
INSERT INTO v_SaveTrans SELECT @iDocType, * FROM t_type_Trans_Stock;
SELECT t.iTransId, t.sDocNo FROM t_Trans t JOIN s_Saved s ON s.iTransId = t.iTransId;
GO
CREATE PROCEDURE xsp_s_GetMenuData AS
SELECT m.iMenuId, m.sName, m.iDocType, m.iParent FROM s_MaxMenu m JOIN s_MaxMenuUser u ON u.iMenuId = m.iMenuId WHERE u.iUserId = @UserId ORDER BY m.iParent, m.iMenuId;
GO
CREATE PROCEDURE xsp_c_GetFields AS
SELECT sFieldName, sCaption, iPosition, iOrder FROM m_Field WHERE iDocType = @iDoctype ORDER BY iPosition, iOrder;
GO
CREATE PROCEDURE xsp_t_getInvVariables AS
SELECT iInputId, sName, fDefault FROM m_InvVariable WHERE iDocType = @iDoc ORDER BY iInputId;
GO
CREATE PROCEDURE xsp_t_GetLayout AS
SELECT sSection, sFieldName, iWidth, iOrder FROM m_Layout WHERE iDocType = @iDoctype ORDER BY sSection, iOrder;
GO
CREATE PROCEDURE xsp_t_GetDocSettings AS
SELECT iInputId, sName, fDefault FROM m_InvVariable WHERE iDocType = @iDoc ORDER BY iInputId;
SELECT t.iTag, t.sName FROM m_DocTag d JOIN m_Tag t ON t.iTag = d.iTag WHERE d.iDocType = @iDoc ORDER BY t.iTag;
SELECT sFieldName, sCaption, iPosition, iOrder FROM m_Field WHERE iDocType = @iDoc ORDER BY iPosition, iOrder;
SELECT sFieldName, sCaption, iOrder FROM m_Field WHERE iDocType = @iDoc AND iPosition = 1 ORDER BY iOrder;
SELECT sFieldName, sCaption, iOrder FROM m_Field WHERE iDocType = @iDoc AND iPosition = 2 ORDER BY iOrder;
GO
CREATE PROCEDURE xsp_c_Settings AS
SELECT iTag, sName FROM m_Tag ORDER BY iTag;
SELECT iInputId, iDocType, sName, fDefault FROM m_InvVariable ORDER BY iInputId;
SELECT sKey, sValue FROM c_Setting WHERE sGroup = 'Batch';
SELECT sKey, sValue FROM c_Setting WHERE sGroup = 'RMA';
SELECT sKey, sValue FROM c_Setting WHERE sGroup = 'Decimal';
GO
CREATE PROCEDURE xsp_m_Web_GetMasters AS
SELECT iMasterId, sCode, sName FROM m_Master WHERE iTag = @iTag AND (sName LIKE '%' || @search || '%' OR sCode LIKE '%' || @search || '%') ORDER BY sName;
GO
CREATE PROCEDURE xsp_m_ProductDetails AS
SELECT m.iMasterId AS iProduct, m.sCode, m.sName, p.iUnit, u.sName AS sUnit, p.fRate, p.iBatch, p.iSerial
    FROM m_Product p JOIN m_Master m ON m.iMasterId = p.iProductId LEFT JOIN m_Unit u ON u.iUnitId = p.iUnit WHERE p.iProductId = @iProduct;
GO
CREATE PROCEDURE xsp_m_GetUnits AS
SELECT u.iUnitId, u.sName, pu.fFactor FROM m_ProductUnit pu JOIN m_Unit u ON u.iUnitId = pu.iUnitId
    WHERE pu.iProductId = @iProduct AND u.sName LIKE '%' || @search || '%' ORDER BY pu.fFactor;
GO
CREATE PROCEDURE xsp_t_GetTransactionSummary AS
SELECT * FROM (SELECT t.iTransId, t.sDocNo, t.sDate, m.sName AS sCustomer, t.sNarration,
        (SELECT COALESCE(SUM(b.fGross), 0) FROM t_TransBody b WHERE b.iTransId = t.iTransId) AS fAmount
    FROM t_Trans t LEFT JOIN m_Master m ON m.iMasterId = t.iCustomer
    WHERE t.iDocType = @iDocType AND (t.sDocNo || ' ' || COALESCE(m.sName, '') || ' ' || COALESCE(t.sNarration, '')) LIKE '%' || @Search || '%')
ORDER BY CASE WHEN lower(@SortDir) = 'desc' THEN NULL ELSE CASE @SortCol WHEN 1 THEN sDocNo WHEN 2 THEN sDate WHEN 3 THEN sCustomer WHEN 4 THEN sNarration WHEN 5 THEN fAmount ELSE iTransId END END,
    CASE WHEN lower(@SortDir) = 'desc' THEN CASE @SortCol WHEN 1 THEN sDocNo WHEN 2 THEN sDate WHEN 3 THEN sCustomer WHEN 4 THEN sNarration WHEN 5 THEN fAmount ELSE iTransId END END DESC
LIMIT @DisplayLength OFFSET @DisplayStart;
SELECT COUNT(*) AS iTotal FROM t_Trans t LEFT JOIN m_Master m ON m.iMasterId = t.iCustomer
    WHERE t.iDocType = @iDocType AND (t.sDocNo || ' ' || COALESCE(m.sName, '') || ' ' || COALESCE(t.sNarration, '')) LIKE '%' || @Search || '%';
GO
CREATE PROCEDURE xsp_t_GetTransactionDetails AS
SELECT t.*, m.sName AS sCustomer FROM t_Trans t LEFT JOIN m_Master m ON m.iMasterId = t.iCustomer WHERE t.iTransId = @iTransId;
SELECT b.*, m.sName AS sProduct FROM t_TransBody b LEFT JOIN m_Master m ON m.iMasterId = b.iProduct WHERE b.iTransId = @iTransId;
SELECT * FROM t_TransBodyBatch WHERE iTransId = @iTransId;
SELECT i.*, v.sName FROM t_TransInputs i LEFT JOIN m_InvVariable v ON v.iInputId = i.iInputId WHERE i.iTransId = @iTransId;
SELECT * FROM t_TransAttachment WHERE iTransId = @iTransId;
SELECT * FROM t_TransFooter WHERE iTransId = @iTransId;
SELECT iProduct, sBatch, sSerialNo FROM t_TransBodyBatch WHERE iTransId = @iTransId AND COALESCE(sSerialNo, '') <> '';
SELECT a.*, r.sDocNo AS sRefDocNo FROM t_TransAdjust a LEFT JOIN t_Trans r ON r.iTransId = a.iRefTransId WHERE a.iTransId = @iTransId;
GO
CREATE PROCEDURE xsp_t_Prev_Next_Top_DocNo AS
SELECT iTransId, sDocNo FROM t_Trans WHERE iTransId = CASE @iType
    WHEN 1 THEN (SELECT MAX(iTransId) FROM t_Trans WHERE iDocType = @iDocType AND iTransId < @iTransID)
    WHEN 2 THEN (SELECT MIN(iTransId) FROM t_Trans WHERE iDocType = @iDocType AND iTransId > @iTransID)
    WHEN 3 THEN (SELECT MIN(iTransId) FROM t_Trans WHERE iDocType = @iDocType)
    ELSE (SELECT MAX(iTransId) FROM t_Trans WHERE iDocType = @iDocType) END;
GO
CREATE PROCEDURE xsp_t_DeleteTransaction AS
DELETE FROM t_Trans WHERE iDocType = @iDocType AND ',' || REPLACE(@iId, ' ', '') || ',' LIKE '%,' || iTransId || ',%';
GO
CREATE PROCEDURE xsp_t_GetBatch AS
SELECT b.sBatch, SUM(b.fQty * d.iStockSign) AS fBalance FROM t_TransBodyBatch b JOIN t_Trans t ON t.iTransId = b.iTransId
    JOIN m_DocType d ON d.iDocType = t.iDocType WHERE b.iProduct = @iProduct AND b.iTransId <> @iTransId GROUP BY b.sBatch ORDER BY b.sBatch;
GO
CREATE PROCEDURE xsp_t_GetSerialNos AS
SELECT DISTINCT b.sBatch, b.sSerialNo FROM t_TransBodyBatch b JOIN t_Trans t ON t.iTransId = b.iTransId JOIN m_DocType d ON d.iDocType = t.iDocType
    WHERE b.iProduct = @iProduct AND (@Batch = '' OR b.sBatch = @Batch) AND d.iStockSign > 0 AND COALESCE(b.sSerialNo, '') <> ''
    AND b.sSerialNo NOT IN (SELECT o.sSerialNo FROM t_TransBodyBatch o JOIN t_Trans ot ON ot.iTransId = o.iTransId JOIN m_DocType od ON od.iDocType = ot.iDocType
        WHERE od.iStockSign < 0 AND o.iProduct = @iProduct AND o.iTransId <> @iTransId AND o.sSerialNo IS NOT NULL)
    ORDER BY b.sSerialNo;
GO
CREATE PROCEDURE xsp_t_Get_ExchangeRate AS
SELECT iCurrency, sDate, fRate FROM m_ExchangeRate WHERE iCurrency = @iCurrency AND sDate <= date(@date) ORDER BY sDate DESC LIMIT 1;
GO
CREATE PROCEDURE xsp_t_GetBillAdjustDetails AS
SELECT t.iTransId, t.sDocNo, t.sDate, b.fAmount, COALESCE(a.fAdjusted, 0) AS fAdjusted, b.fAmount - COALESCE(a.fAdjusted, 0) AS fOpen
    FROM t_Trans t JOIN m_DocType d ON d.iDocType = t.iDocType AND d.iBill = 1
    JOIN (SELECT iTransId, SUM(fGross) AS fAmount FROM t_TransBody GROUP BY iTransId) b ON b.iTransId = t.iTransId
    LEFT JOIN (SELECT iRefTransId, SUM(fAmount) AS fAdjusted FROM t_TransAdjust WHERE iTransId <> @iTransId GROUP BY iRefTransId) a ON a.iRefTransId = t.iTransId
    WHERE t.iCustomer = @iAccount AND b.fAmount - COALESCE(a.fAdjusted, 0) > 0 ORDER BY t.iTransId;
GO
