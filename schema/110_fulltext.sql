-- Tables of the fulltext indexer (inPoint.Fulltext): the queue of items to index
-- (IP_FULLTEXT_QUEUE), the hierarchies with their tables (IP_HIERARCHY) and the formats with their
-- indexed fields (IP_FORMAT_OWNER, IP_FORMAT_FIELD); NVL for the indexer's SQL on PostgreSQL; and the
-- fulltext user "sysfulltext@ip" that the indexer connects to the archive as (archive stand-in's users).
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.ip_fulltext_queue (
    id            bigint PRIMARY KEY,
    tenant_id     integer NOT NULL DEFAULT 1,
    status        integer NOT NULL DEFAULT 0,      -- 0: new; +1000 while claimed; 2000 + IndexStatus when done
    ft_itemuri    varchar(2000) NOT NULL,
    action        integer NOT NULL DEFAULT 1,      -- inPoint.Fulltext.API.IndexAction
    action_data   text,                            -- IndexActionData as JSON
    request_date  timestamp NOT NULL DEFAULT now(),
    retry         integer,
    mindocid      varchar(50),
    maxdocid      varchar(50),
    indexed_on    timestamp
);

CREATE TABLE IF NOT EXISTS nornenia.ip_hierarchy (
    id               integer PRIMARY KEY,
    name             varchar(255) NOT NULL,
    htype            integer NOT NULL DEFAULT 1,   -- inPoint.Fulltext.HierarchyType (1 standard, 2 mailbox)
    tenant_id        integer NOT NULL DEFAULT 1,
    archive_id       smallint NOT NULL DEFAULT 1,
    archive_unit_id  smallint NOT NULL DEFAULT 1,
    folder_table     varchar(128),
    document_table   varchar(128),
    link_table       varchar(128),
    mailbox_table    varchar(128)
);

CREATE TABLE IF NOT EXISTS nornenia.ip_format_owner (
    id               integer PRIMARY KEY,
    name             varchar(255) NOT NULL DEFAULT '',
    modified         timestamp NOT NULL DEFAULT now(),
    tree_visibility  integer NOT NULL DEFAULT 0     -- 0: none
);

CREATE TABLE IF NOT EXISTS nornenia.ip_format_field (
    id           serial PRIMARY KEY,
    format_id    integer NOT NULL REFERENCES nornenia.ip_format_owner (id),
    column_name  varchar(128) NOT NULL,
    name_short   varchar(128) NOT NULL,
    field_type   integer NOT NULL DEFAULT 1,       -- Nornenia.Unify.Common.TypeEnum (1 string, 3 decimal, 4 date)
    is_document  integer NOT NULL DEFAULT 0        -- 1: a document field, 0: a folder field
);

-- The users' display names (read by the indexer's UserDisplayNameCache).
CREATE TABLE IF NOT EXISTS nornenia.nornenia_userreference (
    user_id               integer PRIMARY KEY,
    user_name             varchar(255) NOT NULL,
    downlevel_logon_name  varchar(255),
    display_name          varchar(255),
    tenant_id             integer NOT NULL DEFAULT 0
);

-- NVL as Oracle has it: the first argument, or the second when the first is NULL.
CREATE OR REPLACE FUNCTION nornenia.nvl(anyelement, anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';

INSERT INTO nornenia.arcstub_user (user_id, user_name, tenant_id)
    VALUES (900, 'sysfulltext@ip', 0)
    ON CONFLICT DO NOTHING;
