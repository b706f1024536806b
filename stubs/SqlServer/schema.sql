-- Schema of the SQL Server stand-in, run into SQLite at every start. Batches end at a line holding only GO.
-- CREATE TYPE name AS TABLE (...) records a table type; CREATE PROCEDURE name AS keeps the SQLite statements after
-- AS as the body of that procedure; every other batch runs once. A result set of one column named like an output
-- parameter (AS [@iResult]) sets that parameter.

-- Users: HRMS and Max both log in here.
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
