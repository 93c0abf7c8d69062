-- Tables of the search box (workplace.searchboxmodule): the search forms with their HTML and
-- serialized controls (also saved queries "storage" and recent queries "recentqueries", told apart by
-- FORM_TYPE, the text of SearchBoxCommon.SearchForm.GetStringFormType), the assignment of forms to users
-- and groups, and the recent-query log. Column names follow the SQL in
-- workplace.searchboxmodule/src/DataAccess.cs and the column names of Properties/Resources.cs.
-- The stored procedures the module also calls (CREATE_CUSTOM_SEARCH, SetPublished, PUBLISH_SEARCHFORM,
-- USER_HAS_FORM, GET_FORM_OR_REP) are in 265_searchbox_procedures.sql.
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.searchform (
    form_id             serial PRIMARY KEY,
    tenant_id           integer NOT NULL DEFAULT 1,
    user_id             integer,
    name                varchar(255),
    description         varchar(2000),
    original_sf_id      integer,                     -- recent queries: the form they were run from
    archive             varchar(255),
    hierarchy_id        integer,
    repository_id       integer,
    form_type           varchar(50) NOT NULL,
    html                text,
    searchform_content  text,                        -- SearchFormControls.serialize
    content             text,                        -- the same, under the name the UPDATE statements use
    published           integer NOT NULL DEFAULT 0,  -- 1: published (queries test PUBLISHED = 1)
    published_on        timestamp,
    show_first_doc      boolean NOT NULL DEFAULT false,
    editing_pk          boolean NOT NULL DEFAULT false,
    internal_id         varchar(255),
    result_mode_type    integer,
    guid                integer
);
CREATE INDEX IF NOT EXISTS searchform_user_type ON nornenia.searchform (user_id, form_type);

-- Forms assigned to users or groups (USER_OR_GORUP_ID is the spelling of the module's SQL).
CREATE TABLE IF NOT EXISTS nornenia.searchform_usergroup (
    form_id           integer NOT NULL,
    user_or_gorup_id  integer NOT NULL,
    is_user           integer NOT NULL DEFAULT 0,
    PRIMARY KEY (form_id, user_or_gorup_id)
);

CREATE TABLE IF NOT EXISTS nornenia.recent_query (
    recent_id    serial PRIMARY KEY,
    form_id      integer,
    user_id      integer,
    user_name    varchar(255),
    form_type    varchar(50),
    description  varchar(2000),
    query_date   timestamp
);
CREATE INDEX IF NOT EXISTS recent_query_user_type ON nornenia.recent_query (user_id, form_type);
