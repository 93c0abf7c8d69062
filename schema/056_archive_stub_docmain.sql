-- DocMain of the archive server stand-in (stubs/ArchiveServer): the archive's table of documents with their
-- logical state, as the auto-unlock job (AutoUnlockJob) reads it from {scheme}DocMain: DocId, Status
-- (Nornenia.Archive.LogicalDocMainStatus: 1 checked out, 0 checked in), CheckOutDate and the locking UserId.
-- A view over nornenia.arcstub_document. Safe to load again.

CREATE OR REPLACE VIEW nornenia.docmain AS
    SELECT d.docid,
           d.archive_id,
           d.unit_id,
           CASE WHEN d.checkout_user_id IS NULL AND d.checkout_user IS NULL THEN 0 ELSE 1 END AS status,
           d.checkout_date AS checkoutdate,
           d.checkout_user_id AS userid
    FROM nornenia.arcstub_document d;
