-- Tables of the archive server stand-in (stubs/ArchiveServer), which replaces the archive server
-- behind Nornenia.Archive.INorneniaArchive. Document descriptions, versions, contents, extensions,
-- index values, locks and users live here; the file content lives in the folder named by the
-- setting NorneniaArchive.ContentFolder (one file per arcstub_file row). Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.arcstub_user (
    user_id     integer PRIMARY KEY,
    user_name   varchar(255) NOT NULL,
    tenant_id   integer NOT NULL DEFAULT 0
);
CREATE UNIQUE INDEX IF NOT EXISTS arcstub_user_name ON nornenia.arcstub_user (lower(user_name));

CREATE TABLE IF NOT EXISTS nornenia.arcstub_archive (
    archive_id  smallint PRIMARY KEY,
    name        varchar(128) NOT NULL,
    tenant_id   integer NOT NULL DEFAULT 0,
    db_schema   varchar(128) NOT NULL DEFAULT 'nornenia',
    status      integer NOT NULL DEFAULT 1          -- Nornenia.ComponentStatus (1 = Active)
);

CREATE TABLE IF NOT EXISTS nornenia.arcstub_unit (
    archive_id          smallint NOT NULL REFERENCES nornenia.arcstub_archive (archive_id),
    unit_id             smallint NOT NULL,
    name                varchar(128) NOT NULL,
    status              integer NOT NULL DEFAULT 1,
    max_file_size       bigint,                     -- NULL: no limit
    blocked_extensions  varchar(1000),              -- e.g. '.exe;.bat'; NULL: none
    PRIMARY KEY (archive_id, unit_id)
);

CREATE TABLE IF NOT EXISTS nornenia.arcstub_storage_scheme (
    archive_id  smallint NOT NULL,
    unit_id     smallint NOT NULL,
    scheme_id   integer NOT NULL,
    name        varchar(128) NOT NULL,
    PRIMARY KEY (archive_id, unit_id, scheme_id),
    FOREIGN KEY (archive_id, unit_id) REFERENCES nornenia.arcstub_unit (archive_id, unit_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS nornenia.arcstub_stamp (
    archive_id  smallint NOT NULL,
    unit_id     smallint NOT NULL,
    stamp_id    integer NOT NULL,
    name        varchar(128) NOT NULL,
    user_id     integer,                            -- NULL: a stamp for all users
    PRIMARY KEY (archive_id, unit_id, stamp_id),
    FOREIGN KEY (archive_id, unit_id) REFERENCES nornenia.arcstub_unit (archive_id, unit_id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS nornenia.arcstub_file (
    file_id       bigserial PRIMARY KEY,
    file_name     varchar(512) NOT NULL,
    file_size     bigint NOT NULL,
    md5           char(32) NOT NULL,
    storage_path  varchar(512) NOT NULL,            -- relative to the content folder
    created       timestamp NOT NULL
);

CREATE SEQUENCE IF NOT EXISTS nornenia.arcstub_docid_seq;
CREATE SEQUENCE IF NOT EXISTS nornenia.arcstub_conid_seq;

-- One row per document: its current version, lock and life-cycle state.
CREATE TABLE IF NOT EXISTS nornenia.arcstub_document (
    archive_id        smallint NOT NULL,
    unit_id           smallint NOT NULL,
    docid             varchar(64) NOT NULL,
    current_version   integer NOT NULL,
    doc_type          integer NOT NULL DEFAULT 0,
    creator           varchar(255),
    creator_id        integer,
    creation_date     timestamp NOT NULL,
    checkout_user     varchar(255),
    checkout_user_id  integer,
    checkout_machine  varchar(255),
    checkout_date     timestamp,
    deleted_state     smallint NOT NULL DEFAULT 0,
    retention_months  integer,
    retention_date    timestamp,
    storage_scheme    integer NOT NULL DEFAULT 0,
    PRIMARY KEY (archive_id, unit_id, docid),
    FOREIGN KEY (archive_id, unit_id) REFERENCES nornenia.arcstub_unit (archive_id, unit_id)
);

-- One row per stored version of a document.
CREATE TABLE IF NOT EXISTS nornenia.arcstub_version (
    archive_id        smallint NOT NULL,
    unit_id           smallint NOT NULL,
    docid             varchar(64) NOT NULL,
    version           integer NOT NULL,
    modified_user     varchar(255),
    modified_id       integer,
    modified_machine  varchar(255),
    modified_date     timestamp NOT NULL,
    PRIMARY KEY (archive_id, unit_id, docid, version),
    FOREIGN KEY (archive_id, unit_id, docid) REFERENCES nornenia.arcstub_document (archive_id, unit_id, docid) ON DELETE CASCADE
);

-- The contents of each version; an unchanged content keeps its con_id, con_version and file.
CREATE TABLE IF NOT EXISTS nornenia.arcstub_content (
    archive_id        smallint NOT NULL,
    unit_id           smallint NOT NULL,
    docid             varchar(64) NOT NULL,
    version           integer NOT NULL,
    con_id            varchar(64) NOT NULL,
    con_version       integer NOT NULL,
    con_order         integer NOT NULL DEFAULT 0,
    file_id           bigint NOT NULL REFERENCES nornenia.arcstub_file (file_id),
    creator           varchar(255),
    creator_id        integer,
    creation_date     timestamp NOT NULL,
    modified_user     varchar(255),
    modified_id       integer,
    modified_machine  varchar(255),
    modified_date     timestamp NOT NULL,
    content_type      integer NOT NULL DEFAULT 0,
    eform_type        integer NOT NULL DEFAULT 0,
    coldform_file     integer NOT NULL DEFAULT 0,
    ocr_reference     varchar(512),
    action            integer NOT NULL DEFAULT 0,
    action_param      varchar(1000),
    PRIMARY KEY (archive_id, unit_id, docid, version, con_id),
    FOREIGN KEY (archive_id, unit_id, docid, version) REFERENCES nornenia.arcstub_version (archive_id, unit_id, docid, version) ON DELETE CASCADE
);
CREATE INDEX IF NOT EXISTS arcstub_content_con ON nornenia.arcstub_content (archive_id, unit_id, con_id);

-- Extensions (renditions) of a content in one of its content versions.
CREATE TABLE IF NOT EXISTS nornenia.arcstub_extension (
    archive_id   smallint NOT NULL,
    unit_id      smallint NOT NULL,
    con_id       varchar(64) NOT NULL,
    con_version  integer NOT NULL,
    ex_type      integer NOT NULL,
    file_id      bigint NOT NULL REFERENCES nornenia.arcstub_file (file_id),
    PRIMARY KEY (archive_id, unit_id, con_id, con_version, ex_type)
);

-- Index values of a version (con_id '') and of its contents.
CREATE TABLE IF NOT EXISTS nornenia.arcstub_value (
    archive_id  smallint NOT NULL,
    unit_id     smallint NOT NULL,
    docid       varchar(64) NOT NULL,
    version     integer NOT NULL,
    con_id      varchar(64) NOT NULL DEFAULT '',
    name        varchar(128) NOT NULL,
    type_name   varchar(128) NOT NULL,
    value       text,
    PRIMARY KEY (archive_id, unit_id, docid, version, con_id, name),
    FOREIGN KEY (archive_id, unit_id, docid, version) REFERENCES nornenia.arcstub_version (archive_id, unit_id, docid, version) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS nornenia.arcstub_audit (
    audit_id    bigserial PRIMARY KEY,
    archive_id  smallint NOT NULL,
    unit_id     smallint NOT NULL,
    docid       varchar(64) NOT NULL,
    user_name   varchar(255),
    action      varchar(255),
    entry       text,
    success     boolean NOT NULL,
    logged      timestamp NOT NULL
);

-- The archive and unit that a fresh installation starts with.
INSERT INTO nornenia.arcstub_archive (archive_id, name, tenant_id, db_schema) VALUES (1, 'Nornenia', 0, 'nornenia')
    ON CONFLICT (archive_id) DO NOTHING;
INSERT INTO nornenia.arcstub_unit (archive_id, unit_id, name) VALUES (1, 1, 'Documents')
    ON CONFLICT (archive_id, unit_id) DO NOTHING;
INSERT INTO nornenia.arcstub_storage_scheme (archive_id, unit_id, scheme_id, name) VALUES (1, 1, 0, 'Default')
    ON CONFLICT (archive_id, unit_id, scheme_id) DO NOTHING;
