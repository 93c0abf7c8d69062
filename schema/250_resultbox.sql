-- Tables of the result box (workplace.resultbox.ResultBoxModule): the document basket of each
-- user and the notes kept per item URI. Column names follow the SQL in workplace.resultbox/src/Resource.cs.
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.nornenia_doc_basket (
    doc_basket_item_id      serial PRIMARY KEY,
    userid                  integer NOT NULL,
    link                    varchar(4000),
    link_display_name       varchar(1000),
    basket_item_thumbnail   integer,
    timestamp_added         timestamp,
    basket_item_breadcrumb  varchar(4000),          -- '-1' until a breadcrumb is set
    eid                     varchar(255),
    storage_path            varchar(4000),
    itemtype                integer NOT NULL,       -- Nornenia.Archive.API.LinkType (File = basket documents)
    db_renditionpath        varchar(4000),
    mimetype                varchar(255),
    num_children            integer                 -- position of the item in the user's basket
);
CREATE INDEX IF NOT EXISTS nornenia_doc_basket_user ON nornenia.nornenia_doc_basket (userid, itemtype);

CREATE TABLE IF NOT EXISTS nornenia.nornenia_item_notes (
    itemuri          varchar(2000) PRIMARY KEY,
    notes            bytea,                         -- UTF-8 JSON of Nornenia.API.ItemNotes
    updatetimestamp  timestamp
);
