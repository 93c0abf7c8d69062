-- CleanUpJob: the tables its recycle-bin, reminder and share sections read, with the columns its SQL names.
-- nornenia.recycle: the inPoint recycle bin ({scheme}.recycle); a row is due when DELETION_DATE is older than
--   DeleteAgeDays (never retried) or RETRY_DATE has passed; ERR, ERR_TEXT and RETRY_DATE record a failed purge.
-- dbo.reminders: the reminders' mail times ({schema}DBO.Reminders).
-- dbo.item_share: shares of items ({schema}DBO.ITEM_SHARE; PUBLIC 0 and LINK 1 with DUE passed are unshared).
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.recycle (
    id            serial        NOT NULL PRIMARY KEY,
    user_id       integer,
    user_name     varchar(255),
    name          varchar(255),
    breadcrumb    varchar(2000),
    eid           varchar(64),
    item_uri      varchar(900),
    err           integer       NOT NULL DEFAULT 0,
    err_text      varchar(2000),
    retry_date    timestamp,
    deletion_date timestamp     NOT NULL
);

CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE IF NOT EXISTS dbo.reminders (
    item_uri           varchar(900) NOT NULL,
    mail_time          timestamp,
    expiry_mail_time   timestamp,
    expiry_target_time timestamp
);

CREATE TABLE IF NOT EXISTS dbo.item_share (
    item_id  integer      NOT NULL,
    item_uri varchar(900) NOT NULL,
    public   integer      NOT NULL DEFAULT 0,
    link     integer      NOT NULL DEFAULT 0,
    due      timestamp
);
