-- Stored procedures of the search box (workplace.searchboxmodule.DataAccess), as PostgreSQL
-- functions, worked out from the calling code and the tables of 260_searchbox.sql.
-- The module calls them with CommandType.StoredProcedure and the schema prefix (dbScheme "nornenia."),
-- e.g. nornenia.CREATE_CUSTOM_SEARCH; Npgsql 4.1 sends such a call as
--   SELECT * FROM nornenia.CREATE_CUSTOM_SEARCH("P_USER_ID" := $1, ...)
-- so the arguments carry the callers' parameter names in upper case and in double quotes, and output
-- parameters (P_NEW_FORM_ID, P_RETVALUE) are OUT parameters that Npgsql reads back from the result row.
-- Safe to load again.

-- UpdateRecentQuery (DataAccess.cs) stamps the recent query on the form row.
ALTER TABLE nornenia.searchform ADD COLUMN IF NOT EXISTS query_date timestamp;

-- SEARCHFORM_CONTENT and CONTENT are one value under two names (260_searchbox.sql): the module writes
-- CONTENT (SaveSearchFormControls) or SEARCHFORM_CONTENT (UpdateForm) and reads either; a change of
-- one is copied to the other.
CREATE OR REPLACE FUNCTION nornenia.searchform_content_sync() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP = 'INSERT' THEN
        NEW.content := COALESCE(NEW.content, NEW.searchform_content);
        NEW.searchform_content := COALESCE(NEW.searchform_content, NEW.content);
    ELSIF NEW.content IS DISTINCT FROM OLD.content THEN
        NEW.searchform_content := NEW.content;
    ELSIF NEW.searchform_content IS DISTINCT FROM OLD.searchform_content THEN
        NEW.content := NEW.searchform_content;
    END IF;
    RETURN NEW;
END;
$$;
DROP TRIGGER IF EXISTS searchform_content_sync ON nornenia.searchform;
CREATE TRIGGER searchform_content_sync BEFORE INSERT OR UPDATE ON nornenia.searchform
    FOR EACH ROW EXECUTE FUNCTION nornenia.searchform_content_sync();

-- CREATE_CUSTOM_SEARCH: inserts a form and returns its id (P_NEW_FORM_ID). Called by SaveSearchForm
-- (without P_TENANT_ID) and CreateForm (with it); P_CONTENT is the form's content (serialized controls
-- or XML definition).
CREATE OR REPLACE FUNCTION nornenia.create_custom_search(
    "P_USER_ID" integer, "P_ARCHIVE" text, "P_HIERARCHY_ID" integer, "P_REPOSITORY_ID" integer,
    "P_NAME" text, "P_DESCRIPTION" text, "P_GUID" integer, "P_FORM_TYPE" text, "P_CONTENT" text,
    "P_HTML" text, "P_ORIGINAL_SF_ID" integer, "P_SHOW_FIRST_DOC" boolean, "P_EDITING_PK" boolean,
    "P_INTERNAL_ID" text, "P_PUBLISHED_ON" timestamp, "P_RESULT_MODE_TYPE" integer,
    "P_TENANT_ID" integer DEFAULT 1, OUT "P_NEW_FORM_ID" integer)
LANGUAGE sql AS $$
    INSERT INTO nornenia.searchform (tenant_id, user_id, name, description, original_sf_id, archive, hierarchy_id,
        repository_id, form_type, html, searchform_content, content, published, published_on, show_first_doc,
        editing_pk, internal_id, result_mode_type, guid)
    VALUES (COALESCE("P_TENANT_ID", 1), "P_USER_ID", "P_NAME", "P_DESCRIPTION", "P_ORIGINAL_SF_ID", "P_ARCHIVE",
        "P_HIERARCHY_ID", "P_REPOSITORY_ID", "P_FORM_TYPE", "P_HTML", "P_CONTENT", NULL, 0, "P_PUBLISHED_ON",
        COALESCE("P_SHOW_FIRST_DOC", false), COALESCE("P_EDITING_PK", false), "P_INTERNAL_ID", "P_RESULT_MODE_TYPE",
        "P_GUID")
    RETURNING form_id;
$$;

-- SetPublished: sets the published state (1 published, 0 not) and returns the number of forms changed
-- (P_RETVALUE). Publishing stamps PUBLISHED_ON; withdrawing a publication (DeletePublishedSearchform)
-- also removes the form's assignments to users and groups, which PUBLISH_SEARCHFORM made.
CREATE OR REPLACE FUNCTION nornenia.setpublished("P_FORM_ID" integer, "P_PUBLISHED" integer, OUT "P_RETVALUE" integer)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE nornenia.searchform
       SET published = "P_PUBLISHED",
           published_on = CASE WHEN "P_PUBLISHED" = 1 THEN now() ELSE published_on END
     WHERE form_id = "P_FORM_ID";
    GET DIAGNOSTICS "P_RETVALUE" = ROW_COUNT;
    IF "P_PUBLISHED" = 0 THEN
        DELETE FROM nornenia.searchform_usergroup WHERE form_id = "P_FORM_ID";
    END IF;
END;
$$;

-- PUBLISH_SEARCHFORM: assigns a published form to a user (P_IS_USER 1) or a group (0); assigning again
-- keeps one row and updates its kind.
CREATE OR REPLACE FUNCTION nornenia.publish_searchform("P_FORM_ID" integer, "P_IS_USER" integer, "P_USER_OR_GORUP_ID" integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO nornenia.searchform_usergroup (form_id, user_or_gorup_id, is_user)
    VALUES ("P_FORM_ID", "P_USER_OR_GORUP_ID", COALESCE("P_IS_USER", 0))
    ON CONFLICT (form_id, user_or_gorup_id) DO UPDATE SET is_user = EXCLUDED.is_user;
$$;

-- The forms a user has: his own (USER_ID) and those assigned to him as a user.
CREATE OR REPLACE FUNCTION nornenia.searchbox_user_forms(p_user_id integer)
RETURNS SETOF nornenia.searchform LANGUAGE sql STABLE AS $$
    SELECT s.* FROM nornenia.searchform s
     WHERE s.user_id = p_user_id
        OR EXISTS (SELECT 1 FROM nornenia.searchform_usergroup g
                    WHERE g.form_id = s.form_id AND g.is_user = 1 AND g.user_or_gorup_id = p_user_id);
$$;

-- USER_HAS_FORM: P_RETVALUE 1 when the user has a form of this type with this name (names compared
-- without regard to case), else 0.
CREATE OR REPLACE FUNCTION nornenia.user_has_form("P_USER_ID" integer, "P_FORM_NAME" text, "P_FORM_TYPE" text, OUT "P_RETVALUE" integer)
LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN EXISTS (SELECT 1 FROM nornenia.searchbox_user_forms("P_USER_ID") f
                              WHERE f.form_type = "P_FORM_TYPE" AND upper(f.name) = upper("P_FORM_NAME"))
                THEN 1 ELSE 0 END;
$$;

-- GET_FORM_OR_REP: the user's forms of a type on a hierarchy or repository (0 or NULL: any), by name
-- (NULL: the hierarchy's or repository's form whatever its name), oldest first (the reader keeps the
-- last row). Columns under the aliases of DataAccess.SELFORMCOLUMNS; no table here holds user names.
CREATE OR REPLACE FUNCTION nornenia.get_form_or_rep("P_USER_ID" integer, "P_HIERARCHY_OR_REPOSITORY_ID" integer,
    "P_FORM_NAME" text, "P_FORM_TYPE" text)
RETURNS TABLE (id integer, user_id integer, username varchar, sfname varchar, origsfid integer, archive varchar,
    hid integer, repid integer, ftype varchar, descr varchar, html text, xml text, published integer,
    show_first_doc boolean, editing_pk boolean, internal_id varchar, result_mode_type integer, guid integer)
LANGUAGE sql STABLE AS $$
    SELECT f.form_id, f.user_id, NULL::varchar, f.name, f.original_sf_id, f.archive, f.hierarchy_id, f.repository_id,
           f.form_type, f.description, f.html, f.searchform_content, f.published,
           f.show_first_doc, f.editing_pk, f.internal_id, f.result_mode_type, f.guid
      FROM nornenia.searchbox_user_forms("P_USER_ID") f
     WHERE f.form_type = "P_FORM_TYPE"
       AND (COALESCE("P_HIERARCHY_OR_REPOSITORY_ID", 0) = 0
            OR f.hierarchy_id = "P_HIERARCHY_OR_REPOSITORY_ID" OR f.repository_id = "P_HIERARCHY_OR_REPOSITORY_ID")
       AND ("P_FORM_NAME" IS NULL OR upper(f.name) = upper("P_FORM_NAME"))
     ORDER BY f.form_id;
$$;
