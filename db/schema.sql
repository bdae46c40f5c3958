-- NEWPMS (SYS_MenuUser) schema and seed rows for MariaDB, database dbo
SET NAMES utf8mb4;
DROP DATABASE IF EXISTS dbo;
CREATE DATABASE dbo CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
USE dbo;

CREATE TABLE SYS_userdat (
  MsgId varchar(50) NOT NULL PRIMARY KEY,
  USER_ID varchar(20) NOT NULL,
  USER_PASSWD varchar(100) NOT NULL,
  USER_NAME varchar(50) NOT NULL,
  USER_DEPT varchar(20),
  USER_MEMO varchar(200),
  USER_PREM smallint NOT NULL,
  CREATE_ID varchar(50),
  CREATE_DT datetime,
  NO_STORE varchar(20),
  CANCEL varchar(1),
  TEL1 varchar(30),
  TEL2 varchar(30),
  EMAIL varchar(100),
  IMG varchar(200),
  Client_ID varchar(200)
);
CREATE TABLE SYS_usermenu (
  MsgId varchar(50) NOT NULL PRIMARY KEY,
  USER_ID varchar(20) NOT NULL,
  PROC_NAME varchar(50) NOT NULL,
  PROC_TEXT varchar(100)
);
CREATE TABLE SYS_procdat (PROC_NAME varchar(50) NOT NULL PRIMARY KEY, PROC_TEXT varchar(100), SYS_GROUP varchar(50));
CREATE TABLE SYS_usedlevel (USER_PREM smallint NOT NULL PRIMARY KEY, LEVEL_NAME varchar(50));
CREATE TABLE SYS_YNflag (YN_FLAG varchar(1) NOT NULL PRIMARY KEY, YN_TEXT varchar(20));
CREATE TABLE SYS_dept (USER_DEPT varchar(20) NOT NULL PRIMARY KEY, DEPT_NAME varchar(50));
CREATE TABLE POS_storedat (NO_STORE varchar(20) NOT NULL PRIMARY KEY, NM_STORE varchar(50));
CREATE TABLE LINE_clientdoc (
  Client_ID varchar(50) NOT NULL PRIMARY KEY,
  Client_Secret varchar(100),
  Client_NAME varchar(50),
  REMARK varchar(200),
  CREATE_ID varchar(50),
  CREATE_DT datetime
);

DELIMITER //
CREATE PROCEDURE `SYS_圖像檔更新`(IN pUSER_ID varchar(20), IN pIMG varchar(200))
BEGIN
  UPDATE SYS_userdat SET IMG = pIMG WHERE USER_ID = pUSER_ID;
  SELECT IF(EXISTS (SELECT 1 FROM SYS_userdat WHERE USER_ID = pUSER_ID), 0, 1) AS RESULT;
END //
DELIMITER ;

INSERT INTO SYS_usedlevel VALUES (1, '一般'), (2, '主管'), (3, '管理者');
INSERT INTO SYS_YNflag VALUES ('N', '否'), ('Y', '是');
INSERT INTO SYS_dept VALUES ('D01', '管理部'), ('D02', '營業部');
INSERT INTO POS_storedat VALUES ('S01', '台北店'), ('S02', '台中店');
INSERT INTO LINE_clientdoc VALUES
  ('L01', 'secret01', '總店LINE', '', 'admin', '2026-01-01 09:00:00'),
  ('L02', 'secret02', '分店LINE', '', 'admin', '2026-01-01 09:00:00');
INSERT INTO SYS_procdat VALUES
  ('SYS_MenuUser', '使用者權限', '系統'),
  ('SYS_Dept', '部門資料', '系統'),
  ('POS_Store', '門市資料', '門市');
INSERT INTO SYS_userdat VALUES
  ('00000000-0000-0000-0000-000000000001', 'admin', MD5(CONCAT('0000', 'CAPTCHA_KEY_PLACEHOLDER')), '系統管理員',
   'D01', '', 3, 'admin', '2026-01-01 09:00:00', 'S01', 'N', '', '', '', '', 'L01,L02,'),
  ('00000000-0000-0000-0000-000000000002', 'clerk', MD5(CONCAT('0000', 'CAPTCHA_KEY_PLACEHOLDER')), '門市人員',
   'D02', '', 1, 'admin', '2026-01-01 09:00:00', 'S02', 'N', '', '', '', '', '');
INSERT INTO SYS_usermenu VALUES
  ('00000000-0000-0000-0000-000000000101', 'admin', 'SYS_MenuUser', '使用者權限');

CREATE USER IF NOT EXISTS 'newpms'@'localhost' IDENTIFIED BY 'newpms';
CREATE USER IF NOT EXISTS 'newpms'@'127.0.0.1' IDENTIFIED BY 'newpms';
GRANT ALL PRIVILEGES ON dbo.* TO 'newpms'@'localhost';
GRANT ALL PRIVILEGES ON dbo.* TO 'newpms'@'127.0.0.1';
