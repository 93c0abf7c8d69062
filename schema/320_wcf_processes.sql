-- Nornenia.WCF (NorneniaWCF's business layer): the administration data of processes, repositories, folders,
-- documents, roles and object locks, the archive-side parameters of processes/repositories/tenants, and
-- what the given SQL of that layer names (versiontable, otherentity_table, repository_table, folders, processes,
-- sp_FixPublicTenantServerObjects, COLLATE Latin1_General_CS_AI). Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.versiontable (
    patchversion varchar(64) NOT NULL
);
INSERT INTO nornenia.versiontable (patchversion)
SELECT '2019.3.0.2' WHERE NOT EXISTS (SELECT 1 FROM nornenia.versiontable);

CREATE TABLE IF NOT EXISTS nornenia.processes (
    id             serial       PRIMARY KEY,
    name           varchar(255) NOT NULL,
    position       integer      NOT NULL DEFAULT 0,
    tenantlinkid   integer      NOT NULL DEFAULT 1,
    userlinkid     integer      NOT NULL DEFAULT 0,
    processguid    varchar(64),
    refprocessguid varchar(64),
    settings       text,
    synced         timestamp
);
CREATE INDEX IF NOT EXISTS processes_guid ON nornenia.processes (processguid);

CREATE TABLE IF NOT EXISTS nornenia.repository_table (
    r_id               serial        PRIMARY KEY,
    r_name             varchar(255)  NOT NULL,
    r_description      varchar(1000),
    r_type             integer       NOT NULL DEFAULT 1,
    r_processid        integer       NOT NULL,
    r_userlinkid       integer       NOT NULL DEFAULT 0,
    r_tenantlinkid     integer       NOT NULL DEFAULT 1,
    r_archivepath      varchar(1000),
    r_checksum         varchar(255),
    r_flags            integer       NOT NULL DEFAULT 0,
    r_beta             integer       NOT NULL DEFAULT 0,
    r_distinctversion  varchar(64),
    r_settings         text,
    r_archivesettings  text,
    r_synced           timestamp
);
CREATE INDEX IF NOT EXISTS repository_table_process ON nornenia.repository_table (r_processid);

-- Folders of the repositories (a tree per repository; parentid NULL: root folder).
CREATE TABLE IF NOT EXISTS nornenia.folders (
    id            serial        PRIMARY KEY,
    name          varchar(1000) NOT NULL,
    parentid      integer,
    userlinkid    integer       NOT NULL DEFAULT 0,
    tenantlinkid  integer       NOT NULL DEFAULT 1,
    processid     integer       NOT NULL DEFAULT 0,
    repositoryid  integer,
    checksum      varchar(64)
);
CREATE INDEX IF NOT EXISTS folders_parent ON nornenia.folders (parentid);
CREATE INDEX IF NOT EXISTS folders_repository ON nornenia.folders (repositoryid);

-- Document versions filed in the folders (the archive index the checksums and listings read).
CREATE TABLE IF NOT EXISTS nornenia.documents (
    id             serial        PRIMARY KEY,
    name           varchar(1000) NOT NULL,
    versionnumber  integer       NOT NULL DEFAULT 1,
    folderid       integer       NOT NULL,
    checksum       varchar(64),
    size           bigint,
    modified       timestamp,
    eid            varchar(255)
);
CREATE INDEX IF NOT EXISTS documents_folder ON nornenia.documents (folderid);

-- Repository entities of other components (their criteria4 is the repository name).
CREATE TABLE IF NOT EXISTS nornenia.otherentity_table (
    e_id         serial       PRIMARY KEY,
    e_name       varchar(255),
    e_criteria4  varchar(255),
    e_status     integer      NOT NULL DEFAULT 1
);

-- Numbered parameters of archive objects: objtype P (process), R (repository), T (tenant).
CREATE TABLE IF NOT EXISTS nornenia.arc_parameter (
    objtype  char(1)       NOT NULL,
    objid    integer       NOT NULL,
    paramid  integer       NOT NULL,
    value    varchar(4000),
    PRIMARY KEY (objtype, objid, paramid)
);

CREATE TABLE IF NOT EXISTS nornenia.object_locks (
    objectid   integer  NOT NULL,
    lockgroup  integer  NOT NULL,
    lockkind   integer  NOT NULL DEFAULT 0,
    userid     integer  NOT NULL,
    tenantid   integer  NOT NULL DEFAULT 0,
    processid  integer  NOT NULL DEFAULT 0,
    message    varchar(1000),
    lockedat   timestamp NOT NULL DEFAULT now(),
    PRIMARY KEY (objectid, lockgroup)
);

-- Archive-mart cache tables watched by a repository rename: object name -> process id.
CREATE TABLE IF NOT EXISTS nornenia.archivemart_tables (
    table_name  varchar(255) PRIMARY KEY,
    processid   integer      NOT NULL
);

-- Data-form definitions of the processes.
CREATE TABLE IF NOT EXISTS nornenia.form_definitions (
    process_name    varchar(255) PRIMARY KEY,
    definition_xml  text NOT NULL
);

CREATE TABLE IF NOT EXISTS nornenia.wcf_roles (
    id            serial       PRIMARY KEY,
    name          varchar(255) NOT NULL,
    tenantlinkid  integer      NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS nornenia.wcf_userroles (
    userid  integer NOT NULL,
    roleid  integer NOT NULL,
    PRIMARY KEY (userid, roleid)
);

-- The users table that workplace.server.usermodule reads (quoted mixed-case names as in its SQL).
CREATE TABLE IF NOT EXISTS nornenia."Users" (
    "UserId"              integer      PRIMARY KEY,
    "Name"                varchar(255) NOT NULL,
    "Language"            varchar(20),
    "Email"               varchar(255),
    "AuthenticationType"  varchar(50),
    "userGuid"            varchar(64),
    "Description"         varchar(1000),
    "UserModifiedInterop" integer,
    "TenantId"            integer      NOT NULL DEFAULT 1
);

-- COLLATE Latin1_General_CS_AI (SQL Server): case-sensitive, accent-insensitive comparison.
DO $$
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_collation WHERE collname = 'latin1_general_cs_ai') THEN
        CREATE COLLATION nornenia.latin1_general_cs_ai (provider = icu, locale = 'und-u-ks-level1-kc-true', deterministic = false);
    END IF;
END
$$;

-- Moves a repository of a private owner (user-tenant) to the public tenant: its folders and its row get the
-- destination tenant as user and tenant (the shadow path \\<user>-<tenant>\ becomes \\<tenant>-<tenant>\).
CREATE OR REPLACE FUNCTION nornenia.sp_fixpublictenantserverobjects(
    sourceuserid integer, sourcetenantid integer, destinationtenatntid integer, processid integer,
    oldreponame varchar, newreponame varchar, repoentityid integer)
RETURNS integer
LANGUAGE plpgsql
AS $$
DECLARE
    changed integer;
BEGIN
    UPDATE nornenia.folders f
       SET userlinkid = destinationtenatntid, tenantlinkid = destinationtenatntid
     WHERE f.repositoryid = repoentityid AND f.userlinkid = sourceuserid AND f.tenantlinkid = sourcetenantid;
    GET DIAGNOSTICS changed = ROW_COUNT;
    UPDATE nornenia.repository_table r
       SET r_userlinkid = destinationtenatntid, r_tenantlinkid = destinationtenatntid,
           r_archivepath = replace(r.r_archivepath, '\\' || sourceuserid || '-' || sourcetenantid || '\',
                                   '\\' || destinationtenatntid || '-' || destinationtenatntid || '\')
     WHERE r.r_id = repoentityid;
    RETURN changed;
END
$$;
