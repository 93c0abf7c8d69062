-- Nornenia.WCF (cloud synchronisation): the Office 365 sync values of documents, one row per
-- document (EID) and value name (Nornenia.WCF.Cloud.DataAccess / DALCloud). Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.nornenia_cloudsync (
    eid        varchar(64)  NOT NULL,
    name       varchar(128) NOT NULL,
    value      text,
    created    timestamp    NOT NULL DEFAULT now(),
    PRIMARY KEY (eid, name)
);
