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
