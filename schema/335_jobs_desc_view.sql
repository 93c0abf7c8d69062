-- RelocationJobWorker: the inPoint job rows in the layout the relocation worker reads and updates
-- (inPoint.Jobs.JobManager.JobColumns): job_desc_id is the job id that JobManager.SaveDone/SaveResume take,
-- settings is the item uri, settings_file the settings XML, job_config_xml the resume marker.
-- A simple view, so PostgreSQL lets the worker update status and job_config_xml through it.
CREATE OR REPLACE VIEW nornenia.poise_inpoint_job_desc AS
    SELECT job_id   AS job_desc_id,
           job_type,
           status,
           itemuri  AS settings,
           settings AS settings_file,
           resume   AS job_config_xml
    FROM nornenia.poise_inpoint_jobs;
