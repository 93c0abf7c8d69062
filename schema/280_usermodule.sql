-- workplace.server.usermodule: the tenant table and the user data table of the system tenant.
-- Tenants other than 1 keep their user data in USERDATA_<tenant id> (made like USERDATA when a tenant is set up).
-- Unquoted names, so the code's upper-case SQL names reach these lower-case tables.

CREATE TABLE IF NOT EXISTS nornenia.ip_tenants (
    id                 integer      NOT NULL PRIMARY KEY,
    name               varchar(255) NOT NULL,
    internal_id        varchar(255),
    component_id       varchar(255),
    predefined         integer      NOT NULL DEFAULT 0,
    status             integer      NOT NULL DEFAULT 0,
    default_archive_id smallint     NOT NULL DEFAULT 1
);

-- User data (settings of a page): one row per page and user; userId NULL holds the page's data without owner.
CREATE TABLE IF NOT EXISTS nornenia.userdata (
    pageid varchar(255) NOT NULL,
    userid integer,
    data   bytea
);
CREATE INDEX IF NOT EXISTS userdata_page_user ON nornenia.userdata (pageid, userid);
