-- Module leaves granted to user groups (workplace.groupmodule.server.Manager.modules4user reads them over the
-- user's groups in NORNENIA_USERGROUPREF; the user module's group import writes them with InsertModule4Group).
-- MODULE_NAME is a module leaf of the workplace server: searchbox, resultbox, HierarchyTree, repository,
-- docdesktree, wf_registration, wf_registration_status. Safe to load again.

CREATE TABLE IF NOT EXISTS nornenia.nornenia_groupmoduleref (
    group_id     integer NOT NULL,
    module_name  varchar(255) NOT NULL,
    PRIMARY KEY (group_id, module_name)
);
