-- inPoint.Core.API.Service: the user that the API-key login maps to.
-- The principal conversion (NorneniaServicesExtension.GetPrincipalInfo) maps every API-key identity to
-- Authentication:AdminApiUserName (appsettings.json: "LOCAL\apiadmin") and reads it with
-- workplace.server.usermodule.Manager.GetUserByName (Manager.FindPrincipal), which selects from
-- <schema>.NorneniaUser (and, for the full read, joins <schema>.NorneniaTenants on tenant_id), comparing
-- lower(user_name). Names are stored lower-case, as the user module's CreateUser stores them.
-- Unquoted names, so the code's mixed-case SQL names reach these lower-case tables.

CREATE TABLE IF NOT EXISTS nornenia.norneniatenants (
    tenant_id integer      NOT NULL PRIMARY KEY,
    fqdn      varchar(255)
);

CREATE TABLE IF NOT EXISTS nornenia.norneniauser (
    user_id              integer      NOT NULL PRIMARY KEY,
    user_name            varchar(255) NOT NULL,
    full_name            varchar(255),
    first_name           varchar(255),
    last_name            varchar(255),
    downlevel_logon_name varchar(255),
    user_email           varchar(255),
    description          varchar(1000),
    ldappath             varchar(350),
    iscomputeruser       integer      NOT NULL DEFAULT 0,
    deleted              integer      NOT NULL DEFAULT 0,
    director             integer,
    guid                 varchar(128),
    tenant_id            integer      NOT NULL DEFAULT 1,
    rowguid              varchar(128)
);
CREATE UNIQUE INDEX IF NOT EXISTS norneniauser_name ON nornenia.norneniauser (lower(user_name));

INSERT INTO nornenia.norneniatenants (tenant_id, fqdn) VALUES (1, 'local')
    ON CONFLICT DO NOTHING;

INSERT INTO nornenia.norneniauser (user_id, user_name, full_name, downlevel_logon_name, description, deleted, tenant_id, guid, rowguid)
    VALUES (1, 'local\apiadmin', 'API administrator', 'LOCAL\apiadmin',
            'The user of the API-key login (inPoint.Core.API appsettings.json Authentication:AdminApiUserName).', 0, 1,
            '6d1f7a52-6a3e-4c0f-9d6e-0a3b8c2e1f01', '6d1f7a52-6a3e-4c0f-9d6e-0a3b8c2e1f02')
    ON CONFLICT DO NOTHING;
