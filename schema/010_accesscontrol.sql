-- workplace.AccessControlModule: the rule permission rows that the ACL module imports
-- (DataAccess.AddRulePermission looks a rule up by TABLE_NAME, COLUMN_NAME and VALUE and then inserts
-- or updates it). The per-table owner tables fa_<table>_permtable belong to the data model of a site.
-- Unquoted names, so the code's upper-case SQL names reach these lower-case tables.

CREATE TABLE IF NOT EXISTS nornenia.fa_permount (
    rule_id        serial       NOT NULL PRIMARY KEY,
    table_id       integer      NOT NULL,
    table_name     varchar(255) NOT NULL,
    column_name    varchar(255),
    value          varchar(1000),
    parent_rule_id integer      NOT NULL DEFAULT 0,
    acl_id         integer      NOT NULL DEFAULT 0
);
