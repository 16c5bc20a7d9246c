-- Tables that the jobs of TelroLor (001) and SymeRex (004) read and write, with the columns the
-- code names. T-SQL that SQLite also runs (the SQL Server stand-in loads it into a new database).

-- key counter: the last key handed out for each table
CREATE TABLE keys (keyname varchar(50) NOT NULL PRIMARY KEY, value int NOT NULL, ikeyskey int NULL, tstamp datetime NULL, iuzivid int NULL);

-- metadata of tables that keep archive copies (a_<table>)
CREATE TABLE tabulky (ctablename varchar(50) NOT NULL, calias varchar(50) NULL, cseznampolozek varchar(250) NULL, cvazbaparent varchar(100) NULL);

-- column captions (MS_Description) as PVDBColumns reads them
CREATE TABLE fn_listextendedproperty (objname varchar(128) NOT NULL, value varchar(250) NULL, name varchar(128) NULL);
CREATE TABLE syscolumns (colid smallint NOT NULL, name varchar(128) NOT NULL, id int NULL);

-- users, their module rights and groups
CREATE TABLE uzivatele (iuzivatelid int NOT NULL PRIMARY KEY, clogin varchar(50) NOT NULL);
CREATE TABLE uzivatel (iuzivatelid int NOT NULL PRIMARY KEY, iuzivatelkey int NULL, clogin varchar(50) NOT NULL);
CREATE TABLE kelsys (iuzivatelid int NOT NULL PRIMARY KEY, clogin varchar(50) NOT NULL);
CREATE TABLE pristup (iuzivatelid int NOT NULL, cmodulid varchar(10) NOT NULL, npravo int NOT NULL);
CREATE TABLE usergroup (iuzivatelkey int NOT NULL, igroupid int NOT NULL, nporadi int NOT NULL);

-- application parameters: their list (cispar), values as XML by user and accounting period (parameter)
CREATE TABLE cispar (cmodul varchar(2) NOT NULL, ckod varchar(15) NOT NULL, ctyp char(1) NOT NULL, cwidth varchar(10) NULL, lucobd bit NOT NULL,
    luserset bit NOT NULL, lisarray bit NULL, luserchange bit NULL, cdefaultpar varchar(100) NULL);
CREATE TABLE parameter (iparameterkey int NOT NULL PRIMARY KEY, iuzivatelid int NULL, iucobdkey int NULL, cmodul varchar(2) NOT NULL, cvalue text NULL);
CREATE TABLE ucobd (iucobdkey int NOT NULL PRIMARY KEY, ddatumod datetime NOT NULL, ddatumdo datetime NOT NULL);

-- logins of the web and Android clients
CREATE TABLE androidlogin (iandroidloginkey int NOT NULL PRIMARY KEY, candroididf varchar(50) NULL, cversionandroid varchar(20) NULL, cversionweb varchar(20) NULL,
    clogin varchar(50) NULL, dlast datetime NULL, cguid varchar(60) NULL, iuzivatelid int NULL, cmodul varchar(10) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE wwwkontakt (iwwwkontaktkey int NOT NULL PRIMARY KEY, cprihljmeno varchar(50) NULL, cprihlheslo varchar(50) NULL, codberkid varchar(10) NULL,
    czkratka varchar(10) NULL, ckontaktid varchar(10) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE adresa (iadresakey int NOT NULL PRIMARY KEY, czkratka varchar(10) NOT NULL, cnazev varchar(100) NULL, cobchnazev varchar(100) NULL, culice varchar(50) NULL, cmesto varchar(50) NULL,
    cpsc varchar(6) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE bankucet (ibankucetkey int NOT NULL PRIMARY KEY, iadresakey int NOT NULL, cbankaucet varchar(30) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE koncodbe (ikoncodbekey int NOT NULL PRIMARY KEY, czkratka varchar(10) NOT NULL, codberkid varchar(10) NULL, cnazev varchar(100) NULL, tstamp datetime NULL, iuzivid int NULL);

CREATE TABLE attachment (iattachmentkey int NOT NULL PRIMARY KEY, calias varchar(50) NOT NULL, ialiaskey int NOT NULL, nporadi int NULL,
    gattachment image NULL, cfilename varchar(250) NULL, cext varchar(20) NULL, cnazev varchar(250) NULL);

-- licence owner (no rows here make a licence key valid)
CREATE TABLE firma (ifirmakey int NOT NULL PRIMARY KEY, cobchnazev varchar(100) NULL, cico varchar(12) NULL, cklicico varchar(12) NULL, cklic image NULL);

CREATE TABLE kontakt (ikontaktkey int NOT NULL PRIMARY KEY, czkratka varchar(10) NOT NULL, ckontaktid varchar(10) NULL, ctitulpred varchar(20) NULL, cjmeno varchar(50) NULL,
    cprijmeni varchar(50) NULL, ctitulza varchar(20) NULL, cemail varchar(100) NULL, dnarozeni datetime NULL, tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL);
CREATE UNIQUE INDEX ix_kontakt_id ON kontakt (czkratka, ckontaktid);
CREATE TABLE a_kontakt (ctyparchiv char(2) NOT NULL, ikontaktkey int NOT NULL, czkratka varchar(10) NOT NULL, ckontaktid varchar(10) NULL, ctitulpred varchar(20) NULL, cjmeno varchar(50) NULL,
    cprijmeni varchar(50) NULL, ctitulza varchar(20) NULL, cemail varchar(100) NULL, dnarozeni datetime NULL, tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL,
    iarchivkey int IDENTITY(1,1) PRIMARY KEY);

-- orders: header, items, parameters
CREATE TABLE objednav (iobjednavkey int NOT NULL PRIMARY KEY, cobjed varchar(20) NULL, cobjedpart varchar(50) NULL, cstavobjid varchar(10) NULL,
    cpohyb char(1) NULL, todplatnost datetime NULL, ddodan datetime NULL, lspokojen bit NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL,
    nkurs numeric(10,4) NULL, ykcsuma money NULL, ykccelkdph money NULL, nobjrada int NULL, istredid int NULL,
    lzavazna bit NULL, ccinnostid varchar(10) NULL, coznaceni varchar(100) NULL, cnazev varchar(100) NULL, ckoncnazev varchar(100) NULL, mtext text NULL,
    czkratka varchar(10) NULL, ckontaktid varchar(10) NULL,
    tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL);
CREATE TABLE a_objednav (ctyparchiv char(2) NOT NULL, iobjednavkey int NOT NULL, cobjed varchar(20) NULL, cobjedpart varchar(50) NULL, cstavobjid varchar(10) NULL,
    cpohyb char(1) NULL, todplatnost datetime NULL, ddodan datetime NULL, lspokojen bit NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL,
    nkurs numeric(10,4) NULL, ykcsuma money NULL, ykccelkdph money NULL, nobjrada int NULL, istredid int NULL,
    lzavazna bit NULL, ccinnostid varchar(10) NULL, coznaceni varchar(100) NULL, cnazev varchar(100) NULL, ckoncnazev varchar(100) NULL, mtext text NULL,
    czkratka varchar(10) NULL, ckontaktid varchar(10) NULL,
    tstamp datetime NULL, iuzivid int NULL, ilockuzivid int NULL, tlockdate datetime NULL, iarchivkey int IDENTITY(1,1) PRIMARY KEY);
CREATE TABLE objpol (iobjpolkey int NOT NULL PRIMARY KEY, iobjednavkey int NOT NULL, ckod varchar(15) NULL, czakazid varchar(15) NULL, cnazev varchar(100) NULL,
    ctyp char(1) NULL, cmjednid varchar(5) NULL, ntypdphid int NULL, nmnozstvi numeric(12,3) NULL, nmnozdodan numeric(12,3) NULL, luspokojen bit NULL,
    lalternativa bit NULL, ykcjedn money NULL, ykcjedndph money NULL, nporadi int NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE a_objpol (iarchivkey int NULL, iobjpolkey int NOT NULL, iobjednavkey int NOT NULL, ckod varchar(15) NULL, czakazid varchar(15) NULL, cnazev varchar(100) NULL,
    ctyp char(1) NULL, cmjednid varchar(5) NULL, ntypdphid int NULL, nmnozstvi numeric(12,3) NULL, nmnozdodan numeric(12,3) NULL, luspokojen bit NULL,
    lalternativa bit NULL, ykcjedn money NULL, ykcjedndph money NULL, nporadi int NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE objparam (iobjparamkey int NOT NULL PRIMARY KEY, iobjednavkey int NOT NULL, nporadi int NULL, ckodpara varchar(10) NULL, cparam varchar(100) NULL, tstamp datetime NULL, iuzivid int NULL);

-- invoices and stock documents with their items (GETDOKLAD)
CREATE TABLE faktvyd (ifaktvydkey int NOT NULL PRIMARY KEY, cdoklad varchar(20) NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE fvpol (ifvpolkey int NOT NULL PRIMARY KEY, ifaktvydkey int NOT NULL, cnazev varchar(100) NULL, nporadi int NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE faktprij (ifaktprijkey int NOT NULL PRIMARY KEY, cdoklad varchar(20) NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE fppol (ifppolkey int NOT NULL PRIMARY KEY, ifaktprijkey int NOT NULL, cnazev varchar(100) NULL, nporadi int NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE sklhlav (isklhlavkey int NOT NULL PRIMARY KEY, cdoklad varchar(20) NULL, nsazba1 numeric(5,2) NULL, nsazba2 numeric(5,2) NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE sklpol (isklpolkey int NOT NULL PRIMARY KEY, isklhlavkey int NOT NULL, cnazev varchar(100) NULL, nporadi int NULL, tstamp datetime NULL, iuzivid int NULL);

-- stock cards, their tree of sorts and gift sets
CREATE TABLE sklkarta (isklkartakey int NOT NULL PRIMARY KEY, ctyp char(1) NOT NULL, ckod varchar(15) NOT NULL, czakazid varchar(15) NULL, cnazev varchar(100) NULL,
    ctechnicky text NULL, cobchodne text NULL, cmjednid varchar(5) NULL, ntypdphid int NULL, csklsortid varchar(10) NULL, csklsort2id varchar(10) NULL,
    csklsort3id varchar(10) NULL, ccarovykod varchar(20) NULL, ycenaprod money NULL, ykcproddph money NULL, ldarky bit NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE sklsort (csklsortid varchar(10) NOT NULL PRIMARY KEY, cnazev varchar(100) NULL);
CREATE TABLE sklnmsort (cnadsortid varchar(10) NOT NULL, cpodsortid varchar(10) NOT NULL);
CREATE TABLE sklmatka (isklkartakey int NOT NULL, ckoddite varchar(15) NOT NULL, ctyp char(1) NOT NULL, nmnozstvi numeric(12,3) NULL);

-- SymeRex (004): events and their types, people, employees' birthdays
CREATE TABLE cis_udalosti (icis_udalostikey int NOT NULL PRIMARY KEY, ccis_osobaid varchar(10) NULL, iuzivatelid int NULL, cnazevudid varchar(100) NULL,
    tkdy datetime NULL, tdokdy datetime NULL, czkratka varchar(10) NULL, codberkid varchar(10) NULL, ckontaktid varchar(10) NULL, cmisto varchar(100) NULL,
    mpoznamka text NULL, ccis_udalostitypid varchar(10) NULL, lsplneno bit NULL, lukol bit NULL, iuzividdo int NULL, dtermin datetime NULL, tstamp datetime NULL, iuzivid int NULL);
CREATE TABLE cis_udalostityp (ccis_udalostitypid varchar(10) NOT NULL PRIMARY KEY, cnazev varchar(50) NULL, ncolor int NULL);
CREATE TABLE cis_osoba (ccis_osobaid varchar(10) NOT NULL PRIMARY KEY, iuzivatelid int NULL, ctitulpred varchar(20) NULL, cjmeno varchar(50) NULL,
    cprijmeni varchar(50) NULL, ctitulza varchar(20) NULL);
CREATE TABLE mzosoby (imzosobykey int NOT NULL PRIMARY KEY, titul varchar(20) NULL, jmeno varchar(50) NULL, prijmeni varchar(50) NULL, titulza varchar(20) NULL, datnar datetime NULL);
