-- Office 365 cloud-sync groups of documents (part 022, NorneniaWCF.DocumentOperations.cs through
-- Nornenia.WCF.DatabaseNames): a document archived with O365_ attributes gets one row holding those
-- attributes (JSON object), found again by its EID. Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.CloudSyncGroupOfDocument (
    GroupId     serial PRIMARY KEY,
    Eid         varchar(200) NOT NULL UNIQUE,
    Attributes  text         NOT NULL
);
