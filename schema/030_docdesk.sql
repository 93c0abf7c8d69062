-- Tables of workplace.server.docdeskmodule that its jobs use: the check-out records that the
-- daily automatic undo-checkout (Ixvavik.AutomaticUndoCheckOutSV) clears. The archive-type object tables
-- it checks against (tab_object_9_<type>) belong to the configured archive types and are not made here.
-- Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.tab_checkout (
    id          integer PRIMARY KEY,
    objectid    integer NOT NULL,
    purpose     integer NOT NULL,                   -- 1 and 2: check-outs the job considers
    role        varchar(50),                        -- 'FILE_OPERATION' for file check-outs
    typeifier   varchar(50),
    operatorid  integer,
    ownerid     integer
);
