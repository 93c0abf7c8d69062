-- Recycle bin of the archive server stand-in (stubs/ArchiveServer): one row per logically deleted
-- document (DeleteLogical), with who deleted it and when; RestoreLogical removes the row.
-- INorneniaArchive.ListRecycleBinSelf / ListRecycleBinAll read it. Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.arcstub_recycle_bin (
    entry_id       serial PRIMARY KEY,
    archive_id     smallint NOT NULL,
    unit_id        smallint NOT NULL,
    docid          varchar(64) NOT NULL,
    user_id        integer,
    user_name      varchar(255),
    deletion_date  timestamp NOT NULL,
    FOREIGN KEY (archive_id, unit_id, docid) REFERENCES nornenia.arcstub_document (archive_id, unit_id, docid) ON DELETE CASCADE
);
CREATE INDEX IF NOT EXISTS arcstub_recycle_bin_doc ON nornenia.arcstub_recycle_bin (archive_id, unit_id, docid);
