-- Tables that the jobs of TelroLor (001) and SymeRex (004) read and write, with the columns the
-- code names. T-SQL that SQLite also runs (the SQL Server stand-in loads it into a new database).

-- key counter: the last key handed out for each table
CREATE TABLE keys (keyname varchar(50) NOT NULL PRIMARY KEY, value int NOT NULL, ikeyskey int NULL, tstamp datetime NULL, iuzivid int NULL);

-- metadata of tables that keep archive copies (a_<table>)
CREATE TABLE tabulky (ctablename varchar(50) NOT NULL, calias varchar(50) NULL, cseznampolozek varchar(250) NULL, cvazbaparent varchar(100) NULL);

-- column captions (MS_Description) as PVDBColumns reads them
CREATE TABLE fn_listextendedproperty (objname varchar(128) NOT NULL, value varchar(250) NULL, name varchar(128) NULL);
CREATE TABLE syscolumns (colid smallint NOT NULL, name varchar(128) NOT NULL, id int NULL);

CREATE TABLE uzivatele (iuzivatelid int NOT NULL PRIMARY KEY, clogin varchar(50) NOT NULL);

CREATE TABLE attachment (iattachmentkey int NOT NULL PRIMARY KEY, calias varchar(50) NOT NULL, ialiaskey int NOT NULL, nporadi int NULL,
    gattachment image NULL, cfilename varchar(250) NULL, cext varchar(20) NULL, cnazev varchar(250) NULL);

-- licence owner (no rows here make a licence key valid)
CREATE TABLE firma (ifirmakey int NOT NULL PRIMARY KEY, cobchnazev varchar(100) NULL, cico varchar(12) NULL, cklicico varchar(12) NULL, cklic image NULL);

CREATE TABLE kontakt (ikontaktkey int NOT NULL PRIMARY KEY, czkratka varchar(10) NOT NULL, ckontaktid varchar(10) NULL, cjmeno varchar(50) NULL,
    cprijmeni varchar(50) NULL, cemail varchar(100) NULL, dnarozeni datetime NULL, tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL);
CREATE UNIQUE INDEX ix_kontakt_id ON kontakt (czkratka, ckontaktid);
CREATE TABLE a_kontakt (ctyparchiv char(2) NOT NULL, ikontaktkey int NOT NULL, czkratka varchar(10) NOT NULL, ckontaktid varchar(10) NULL, cjmeno varchar(50) NULL,
    cprijmeni varchar(50) NULL, cemail varchar(100) NULL, dnarozeni datetime NULL, tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL,
    iarchivkey int IDENTITY(1,1) PRIMARY KEY);
