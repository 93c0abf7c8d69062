-- The schema that holds the Nornenia system tables (the archive's "DbScheme" in the settings).
-- Each schema/*.sql file is loaded in name order by schema/create-db.sh and must be safe to load again
-- (CREATE ... IF NOT EXISTS, CREATE OR REPLACE).
CREATE SCHEMA IF NOT EXISTS nornenia;
