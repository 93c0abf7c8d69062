-- inPoint.Jobs.Purge.PurgeJobDB: purge (deletion) requests and their items.
-- ip_purge_request: one request per tenant and public id (PID); STATUS = inPoint.Common.Purge.PurgeStatus
--   (4 Verify: released to the purge job, 7 Supercede: cancelled; the job ends them in 5/6 AuditReady/
--   AuditOverload or 8 Superseded); AUDIT_LOCATION: the folder (later the document) of the audit zip.
-- ip_purge_items: the items the administrator listed; ip_purge_items_extra: the documents and folders
--   below listed folders of a recursive request, written by the job. STATUS = PurgeItemStatus (0 pending).
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.ip_purge_request (
    id             serial        NOT NULL PRIMARY KEY,
    tenant_id      integer       NOT NULL,
    pid            varchar(64)   NOT NULL,
    name           varchar(255)  NOT NULL,
    description    varchar(2000),
    creator_id     integer       NOT NULL DEFAULT 0,
    creation_date  timestamp     NOT NULL,
    work_order     varchar(900),
    audit_location varchar(900),
    is_recursive   boolean       NOT NULL DEFAULT false,
    start_date     timestamp,
    finished_date  timestamp,
    priority       integer       NOT NULL DEFAULT 0,
    status         integer       NOT NULL DEFAULT 0,
    machine        varchar(255)
);
CREATE UNIQUE INDEX IF NOT EXISTS ip_purge_request_pid ON nornenia.ip_purge_request (tenant_id, pid);

CREATE TABLE IF NOT EXISTS nornenia.ip_purge_items (
    id             bigserial     NOT NULL PRIMARY KEY,
    purge_id       integer       NOT NULL REFERENCES nornenia.ip_purge_request (id) ON DELETE CASCADE,
    uri            varchar(900)  NOT NULL,
    status         integer       NOT NULL DEFAULT 0,
    error_log      text,
    audit_log      text,
    retention_date timestamp
);
CREATE INDEX IF NOT EXISTS ip_purge_items_req ON nornenia.ip_purge_items (purge_id, status);

CREATE TABLE IF NOT EXISTS nornenia.ip_purge_items_extra (
    id             bigserial     NOT NULL PRIMARY KEY,
    purge_id       integer       NOT NULL REFERENCES nornenia.ip_purge_request (id) ON DELETE CASCADE,
    uri            varchar(900)  NOT NULL,
    status         integer       NOT NULL DEFAULT 0,
    error_log      text,
    audit_log      text,
    retention_date timestamp
);
CREATE INDEX IF NOT EXISTS ip_purge_items_extra_req ON nornenia.ip_purge_items_extra (purge_id, status);
