-- inPoint.Jobs and the job-manager stand-in (stubs/JobManager).
-- nornenia.poise_inpoint_jobs: the inPoint job queue of inPoint.Jobs.JobManager (inPoint.Info.JobTable), columns in
--   the order JobManager reads them by position; createdate repeats create_date for JobManager's "ORDER BY CreateDate".
-- dbo.poise_inpoint_jobs: the same rows under the name CleanUpJob uses ({schema}DBO.poise_inpoint_jobs).
-- dbo.job_queue: the job manager's jobs as CleanUpJob reads them ({schema}DBO.JOB_QUEUE; JOB_STATUS 3 = finished),
--   written by the stand-in when it is given a connection string.

CREATE TABLE IF NOT EXISTS nornenia.poise_inpoint_jobs (
    job_id      serial        NOT NULL PRIMARY KEY,
    create_date timestamp     NOT NULL,
    finish_date timestamp,
    job_type    varchar(100)  NOT NULL,
    status      integer       NOT NULL DEFAULT 0,
    itemuri     varchar(900),
    settings    bytea,
    job_msg     varchar(4000),
    resume      text,
    createdate  timestamp GENERATED ALWAYS AS (create_date) STORED
);
CREATE INDEX IF NOT EXISTS poise_inpoint_jobs_type_uri ON nornenia.poise_inpoint_jobs (job_type, itemuri);

CREATE SCHEMA IF NOT EXISTS dbo;

CREATE OR REPLACE VIEW dbo.poise_inpoint_jobs AS
    SELECT job_id, create_date, finish_date, job_type, status, itemuri, settings, job_msg, resume
    FROM nornenia.poise_inpoint_jobs;

CREATE TABLE IF NOT EXISTS dbo.job_queue (
    job_id      varchar(50)   NOT NULL PRIMARY KEY,
    job_name    varchar(255),
    job_class   text,
    tenant      integer       NOT NULL DEFAULT 0,
    active      boolean       NOT NULL DEFAULT false,
    job_status  integer       NOT NULL DEFAULT 0,
    cur_errors  integer       NOT NULL DEFAULT 0,
    processed   integer       NOT NULL DEFAULT 0,
    settings    bytea,
    last_run    timestamp,
    finish_date timestamp
);
