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

-- orders: header, items, parameters
CREATE TABLE objednav (iobjednavkey int NOT NULL PRIMARY KEY, cobjed varchar(20) NULL, cobjedpart varchar(50) NULL, cstavobjid varchar(10) NULL,
    cpohyb char(1) NULL, todplatnost datetime NULL, ddodan datetime NULL, lspokojen bit NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL,
    nkurs numeric(10,4) NULL, ykcsuma money NULL, ykccelkdph money NULL, nobjrada int NULL, istredid int NULL,
    tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL);
CREATE TABLE a_objednav (ctyparchiv char(2) NOT NULL, iobjednavkey int NOT NULL, cobjed varchar(20) NULL, cobjedpart varchar(50) NULL, cstavobjid varchar(10) NULL,
    cpohyb char(1) NULL, todplatnost datetime NULL, ddodan datetime NULL, lspokojen bit NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL,
    nkurs numeric(10,4) NULL, ykcsuma money NULL, ykccelkdph money NULL, nobjrada int NULL, istredid int NULL,
    tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL, iarchivkey int IDENTITY(1,1) PRIMARY KEY);
CREATE TABLE objpol (iobjpolkey int NOT NULL PRIMARY KEY, iobjednavkey int NOT NULL, ckod varchar(15) NULL, czakazid varchar(15) NULL, cnazev varchar(100) NULL,
    ctyp char(1) NULL, cmjednid varchar(5) NULL, ntypdphid int NULL, nmnozstvi numeric(12,3) NULL, nmnozdodan numeric(12,3) NULL, luspokojen bit NULL,
    lalternativa bit NULL, ykcjedn money NULL, ykcjedndph money NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE a_objpol (iarchivkey int NULL, iobjpolkey int NOT NULL, iobjednavkey int NOT NULL, ckod varchar(15) NULL, czakazid varchar(15) NULL, cnazev varchar(100) NULL,
    ctyp char(1) NULL, cmjednid varchar(5) NULL, ntypdphid int NULL, nmnozstvi numeric(12,3) NULL, nmnozdodan numeric(12,3) NULL, luspokojen bit NULL,
    lalternativa bit NULL, ykcjedn money NULL, ykcjedndph money NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE objparam (iobjparamkey int NOT NULL PRIMARY KEY, iobjednavkey int NOT NULL, ckodpara varchar(10) NULL, cparam varchar(100) NULL, tstamp datetime NULL, iuzivid int NULL);
