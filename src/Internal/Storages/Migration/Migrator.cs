/*
 * Brings the local database schema up to version 6 by running SQL scripts in ascending version
 * order. Migrate reads the stored schema version and selects every script with a higher number. It
 * executes each script and records its number right after it runs. If a script throws, the stored
 * version stays at the last script that finished, and the next call starts again from the failing
 * one. The scripts create tables or add columns and carry no existence checks, so the stored
 * version is what keeps each one from running twice.
 */
using System.Collections.Generic;
using System.Linq;
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Tools;

namespace LansaVan.Core.Internal.Storages.Migration
{
    internal sealed class Migrator : IMigrator
    {
        private readonly IDatabase database;

        /// <summary>
        /// Must equal the highest key in updates. If a script 7 were added without raising this,
        /// Migrate would skip the whole block on databases already at 6 and never apply it.
        /// </summary>
        private const long CURRENT_VERSION = 6;
        /// <summary>
        /// Keys are schema versions; each value is the SQL that moves a database from the version
        /// below to that key.
        /// </summary>
        private readonly Dictionary<long, string> updates = new Dictionary<long, string> {
            {1, VERSION_1},
            {2, VERSION_2},
            {3, VERSION_3},
            {4, VERSION_4},
            {5, VERSION_5},
            {6, VERSION_6}
        };

        public Migrator(IDatabase database)
        {
            this.database = database;
            
            Ensure.ArgumentNotNull(database, nameof(database));
        }

        public void Migrate()
        {
            var version = database.GetSchemaVersion();

            // Example: a stored version of 3 selects keys 4, 5 and 6 and runs them in that order,
            // while a stored 6 or higher runs nothing.
            if (version < CURRENT_VERSION)
            {
                // Dictionary enumeration order is not something to rely on, so the OrderBy on the
                // key below is what fixes the execution order.
                var u = updates.Where(x => x.Key > version).ToList();
                foreach (var update in u.OrderBy(x => x.Key))
                {
                    database.ExecuteNonQueryCommand(update.Value);
                    // The version is saved after each script rather than once at the end, so
                    // scripts already applied are not replayed after a later one fails.
                    database.SetSchemaVersion(update.Key);
                }
            }
        }

        /// <summary>
        /// Adds an sdkTools table with an autoincrement id and a metadata text column whose default
        /// is the text '[]'.
        /// </summary>
        private const string VERSION_6 = @"
create table sdkTools
(
    id             integer not null
            primary key autoincrement,
    metadata text default '[]'
);
";
        
        /// <summary>
        /// Adds lansavanIdTimeout; rows that existed before this step hold null in the new column.
        /// </summary>
        private const string VERSION_5 = @"
alter table projects add column lansavanIdTimeout integer;
";
        
        /// <summary>
        /// Adds two integer columns to projects that existing rows hold as null. ProjectEntry
        /// writes them through SetString and parses them back with Convert.ToInt64.
        /// </summary>
        private const string VERSION_4 = @"
alter table projects add column numberOfCurrencies integer;
alter table projects add column userCardKeysCount integer;
";

        /// <summary>
        /// Creates abTestProject and abTestExperiments, both referencing projects, and
        /// abTestExperimentsState, which references users. Its experimentId column carries no
        /// foreign key.
        /// </summary>
        private const string VERSION_3 = @"
create table abTestProject
(
    id             integer not null
        constraint abTestProject_pk
            primary key autoincrement,
    projectId      integer not null
        references projects,
    version        integer default 0 not null,
    userProperties text
);

create table abTestExperiments
(
    id             integer not null
        constraint abTestExperiments_pk
            primary key autoincrement,
    projectId      integer not null
        references projects,
    experimentId   integer,
    creationDate   integer,
    updateDate     integer,
    completionDate integer,
    isTesting      integer default 0 not null,
    parameters     text,
    conditions     text
);

create table abTestExperimentsState
(
    id           integer not null
        constraint abTestExperimentsState_pk
            primary key autoincrement,
    userId       integer not null
        references users,
    experimentId integer not null,
    runAbility   integer,
    involvement  text
);
";

        /// <summary>
        /// Adds lansavanIdTimestamp to users; existing users get null until it is written.
        /// </summary>
        private const string VERSION_2 = @"
alter table users
add column lansavanIdTimestamp integer;
";

        /// <summary>
        /// Initial schema. Every table gets an integer autoincrement id, and child tables reference
        /// either projects or users through a plain references clause. projects.activeUserId is
        /// left without one.
        /// </summary>
        private const string VERSION_1 = @"
create table deviceIdentifiers
(
    id integer not null
		constraint device_pk
			primary key autoincrement,
	uuid text,
	deviceId text,
	previousDeviceId text
);

create table projects
(
	id integer not null
		constraint project_pk
			primary key autoincrement,
	applicationId text,
	trackingAvailable integer,
	sessionTimeout integer,
	aliveTimeout integer,
	currencyAggregationTimeout integer,
	countForRequest integer,
	eventParamsCount integer,
	serverTime integer,
	savedTime integer,
	timeForRequest integer,
	isUserCounting integer,
	isReferralSent integer,
	appVersion text,
	appBuildVersion text,
	excludeJson text,
	activeUserId integer
);

create table users
(
	id integer not null
		constraint user_pk
			primary key autoincrement,
	projectId integer
		references projects,
	isDefault integer,
	isLevelResourcesSuspended integer,
	level integer,
	registered integer,
	lastForeground integer,
	lastBackground integer,
    lansavanId integer,
	crossPlatformLansavanId integer,
	crossPlatformId text,
	previousCrossPlatformId text,
	sessionId integer
);


create table realCurrencyPaymentMarks
(
	id integer not null
		constraint user_pk
			primary key autoincrement,
	projectId integer
		references projects,
	orderId text
);

create table events
(
	id integer not null
		constraint event_pk
			primary key autoincrement,
	userId integer
		references users,
	code text,
	json text
);

create table packages
(
	id integer not null
		constraint request_pk
			primary key autoincrement,
	userId integer
		references users,
	json text,
    uuid text
);

create table tutorialStepMarks
(
	id integer not null
		constraint level_resource_pk
			primary key autoincrement,
	userId integer
		references users,
	step integer
);

create table levelResources
(
	id integer not null
		constraint level_resource_pk
			primary key autoincrement,
	userId integer
		references users,
	type integer,
	name text,
	amount integer
);

create table currencyAccrualsInfo
(
	id integer not null
		constraint currency_accrual_info_pk
			primary key autoincrement,
	userId integer
		references users,
	updateTimestamp integer,
    updateSessionId integer
);

create table currencyAccruals
(
	id integer not null
		constraint currency_accrual_pk
			primary key autoincrement,
	userId integer
		references users,
	type integer,
	source text,
	name text,
	amount integer
);


create table userParameters
(
	id integer not null
		constraint currency_accrual_pk
			primary key autoincrement,
	userId integer
		references users,
	key text,
	updated integer,
	boolValue integer,
	longValue integer,
	doubleValue real,
	stringValue text
);


create table userParametersInfo
(
	id integer not null
		constraint currency_accrual_pk
			primary key autoincrement,
	userId integer
		references users,
	key text,
	clearMark integer
);
";
    }
}
