/*
 * Keeps an in-memory cache of custom field groupings per user and level, and per user and
 * repository, loaded from the database and stored as joined strings. LoadCustomGroups rebuilds the
 * lookups under syncRoot, and the Get methods read them under the same lock, returning null when a
 * key is absent. The Save and Remove methods write grouping rows in one transaction through
 * UpdateCustomGroups, which drops the affected cache entry first. For a non-null user it then
 * starts a background thread that waits two seconds and reloads the whole cache.
 */
using AppCore;
using HierarchyCommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using wpcommon;

namespace HierarchyModule
{
	public class CustomGroup
	{
		public CustomGroup()
		{
		}

		/// <summary>
		/// The key is the user id, string table entry 387 and the level id, which is the same
		/// layout the loader builds for level rows, so a lookup only hits entries made by
		/// LoadCustomGroups.
		/// </summary>
		public static string GetLevelCustomGroups(int userId, int levelId)
		{
			string key = userId.ToString() + PackedStringTable.ReadString(387) + levelId.ToString();
			lock (CustomGroup.syncRoot)
			{
				if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
				{
					return CustomGroup.customLevelGroupingDict[key];
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the form in which each value carries its level id as a prefix; it is built in
		/// the same pass as the plain form, so both dictionaries hold the same keys.
		/// </summary>
		public static string GetLevelCustomGroupsWithAlias(int userId, int levelId)
		{
			string key = userId.ToString() + PackedStringTable.ReadString(387) + levelId.ToString();
			lock (CustomGroup.syncRoot)
			{
				if (CustomGroup.customLevelGroupingWithAliasDict.ContainsKey(key))
				{
					return CustomGroup.customLevelGroupingWithAliasDict[key];
				}
				return null;
			}
		}

		/// <summary>
		/// Repository entries live in customLevelGroupingDict beside level entries and are kept
		/// apart only by using entry 390 instead of 387 in the key; repositories have no alias
		/// form.
		/// </summary>
		public static string GetRepCustomGroups(int userId, int repositoryId)
		{
			string key = userId.ToString() + PackedStringTable.ReadString(390) + repositoryId.ToString();
			lock (CustomGroup.syncRoot)
			{
				if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
				{
					return CustomGroup.customLevelGroupingDict[key];
				}
				return null;
			}
		}

		/// <summary>
		/// Holding syncRoot across both loads makes readers wait for the whole rebuild instead of
		/// seeing a half-filled cache. The level load must run first because it clears the
		/// dictionary, which the repository load then adds to without clearing.
		/// </summary>
		public static void LoadCustomGroups()
		{
			lock (CustomGroup.syncRoot)
			{
				CustomGroup.LoadCustomGroups(null);
				CustomGroup.LoadReplCustomGroups();
			}
		}

		/// <summary>
		/// A null userId selects the unfiltered query; the only caller in this class passes null,
		/// so every reload covers all users.
		/// </summary>
		private static void LoadCustomGroups(int? userId)
		{
			// Both lookups are cleared before the query runs, so readers see nothing at all if
			// the query throws.
			CustomGroup.customLevelGroupingDict.Clear();
			CustomGroup.customLevelGroupingWithAliasDict.Clear();
			using (NorneniaDBConnection norneniaDBConnection = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand norneniaDBCommand = norneniaDBConnection.CreateCommand(null, ""))
				{
					if (userId != null)
					{
						norneniaDBCommand.CommandText = string.Format(PackedStringTable.ReadString(943), ConfigurationFileManager.NorneniaDbSchema, norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(1481), DbType.Int32, userId));
					}
					else
					{
						norneniaDBCommand.CommandText = string.Format(PackedStringTable.ReadString(393), ConfigurationFileManager.NorneniaDbSchema);
					}
					using (IDataReader dataReader = norneniaDBCommand.ExecuteReader())
					{
						int ordinal = dataReader.GetOrdinal(PackedStringTable.ReadString(1481));
						int ordinal2 = dataReader.GetOrdinal(PackedStringTable.ReadString(1496));
						int ordinal3 = dataReader.GetOrdinal(PackedStringTable.ReadString(1513));
						int num = 0;
						int num2 = 0;
						int num3 = 0;
						int num4 = 0;
						string text = "";
						string text2 = "";
						string key = "";
						// Consecutive rows with the same id pair form one run, whose values are
						// joined and stored when the pair changes. For example, rows (5,7,A),
						// (5,7,B), (5,8,C) store A and B joined under key 5/7, and C is stored
						// under 5/8 by the flush after the loop. If a pair shows up again later,
						// its later run replaces the earlier one.
						while (dataReader.Read())
						{
							num3 = DBAccess.ConvertValue<int>(dataReader, ordinal);
							num4 = DBAccess.ConvertValue<int>(dataReader, ordinal2);
							// Because 0 also means that no run has started, rows whose first id is
							// 0 do not get a run of their own, and their values carry into the
							// next row's run.
							if (num == 0)
							{
								num = num3;
								num2 = num4;
							}
							if (num3 != num || num4 != num2)
							{
								key = num.ToString() + PackedStringTable.ReadString(387) + num2.ToString();
								if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
								{
									CustomGroup.customLevelGroupingDict[key] = text;
									CustomGroup.customLevelGroupingWithAliasDict[key] = text2;
								}
								else
								{
									CustomGroup.customLevelGroupingDict.Add(key, text);
									CustomGroup.customLevelGroupingWithAliasDict.Add(key, text2);
								}
								text = "";
								text2 = "";
								num = num3;
								num2 = num4;
							}
							string value = DBAccess.GetValue<string>(dataReader, ordinal3);
							// The joiner from entry 1542 goes only between values, so a run with a
							// single value stores just that value.
							text = text + (string.IsNullOrEmpty(text) ? "" : PackedStringTable.ReadString(1542)) + value;
							// Each alias item is entry 387, the level id, entry 1545 and then the
							// value. num4 equals num2 here because a change of pair has already
							// flushed.
							text2 = text2 + (string.IsNullOrEmpty(text2) ? "" : PackedStringTable.ReadString(1542)) + PackedStringTable.ReadString(387) + num4.ToString() + PackedStringTable.ReadString(1545) + value;
						}
						// This flushes the last run. With no rows, num3 and num4 stay 0, so an
						// entry keyed by two zeros with empty strings is stored.
						key = num3.ToString() + PackedStringTable.ReadString(387) + num4.ToString();
						if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
						{
							CustomGroup.customLevelGroupingDict[key] = text;
							CustomGroup.customLevelGroupingWithAliasDict[key] = text2;
						}
						else
						{
							CustomGroup.customLevelGroupingDict.Add(key, text);
							CustomGroup.customLevelGroupingWithAliasDict.Add(key, text2);
						}
					}
				}
			}
		}

		private static void LoadReplCustomGroups()
		{
			string commandText = string.Format(PackedStringTable.ReadString(1548), ConfigurationFileManager.NorneniaDbSchema);
			using (NorneniaDBConnection norneniaDBConnection = ConfigurationFileManager.NorneniaDbConnection)
			{
				using (NorneniaDBCommand norneniaDBCommand = norneniaDBConnection.CreateCommand(null, commandText))
				{
					using (IDataReader dataReader = norneniaDBCommand.ExecuteReader())
					{
						int ordinal = dataReader.GetOrdinal(PackedStringTable.ReadString(1481));
						int ordinal2 = dataReader.GetOrdinal(PackedStringTable.ReadString(2128));
						int ordinal3 = dataReader.GetOrdinal(PackedStringTable.ReadString(1513));
						int num = 0;
						int num2 = 0;
						int num3 = 0;
						int num4 = 0;
						string text = "";
						string key = "";
						while (dataReader.Read())
						{
							num3 = DBAccess.ConvertValue<int>(dataReader, ordinal);
							num4 = DBAccess.ConvertValue<int>(dataReader, ordinal2);
							if (num == 0)
							{
								num = num3;
								num2 = num4;
							}
							if (num3 != num || num4 != num2)
							{
								// Repository keys use entry 390 so they cannot collide with level
								// keys in the shared dictionary.
								key = num.ToString() + PackedStringTable.ReadString(390) + num2.ToString();
								if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
								{
									CustomGroup.customLevelGroupingDict[key] = text;
								}
								else
								{
									CustomGroup.customLevelGroupingDict.Add(key, text);
								}
								text = "";
								num = num3;
								num2 = num4;
							}
							// Unlike the level form, the joiner is added after every value, so
							// each stored repository string ends with one joiner.
							text = text + DBAccess.GetValue<string>(dataReader, ordinal3) + PackedStringTable.ReadString(1542);
						}
						// This is the final flush for the last run, with the same zero-key result
						// when no rows were read.
						key = num3.ToString() + PackedStringTable.ReadString(390) + num4.ToString();
						if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
						{
							CustomGroup.customLevelGroupingDict[key] = text;
						}
						else
						{
							CustomGroup.customLevelGroupingDict.Add(key, text);
						}
					}
				}
			}
		}

		/// <summary>
		/// Passing 0 as the repository id makes UpdateCustomGroups work in level mode.
		/// </summary>
		public static void SaveLevelFieldGroupping(int? userId, int levelID, List<RepositoryField> groupingFields)
		{
			CustomGroup.UpdateCustomGroups(userId, levelID, 0, groupingFields, false);
		}

		public static void SaveReplFieldGroupping(int? userId, int repositoryID, List<RepositoryField> groupingFields)
		{
			CustomGroup.UpdateCustomGroups(userId, 0, repositoryID, groupingFields, false);
		}

		/// <summary>
		/// For a non-null user, UpdateCustomGroups already starts one delayed reload, so a level
		/// removal leads to two full reloads. The repository variant relies on that single one.
		/// </summary>
		public static void RemoveCustomLevelFieldGroupping(int userId, int levelID)
		{
			CustomGroup.UpdateCustomGroups(new int?(userId), levelID, 0, null, true);
			new Thread(new ParameterizedThreadStart(CustomGroup.DelayedReloadAfterUpdate)).Start(userId);
		}

		public static void RemoveCustomRepFieldGroupping(int userId, int repositoryID)
		{
			CustomGroup.UpdateCustomGroups(new int?(userId), 0, repositoryID, null, true);
		}

		/// <summary>
		/// A nonzero levelId takes precedence. It selects the level column name and id, and
		/// repositoryId is used only when levelId is 0.
		/// </summary>
		private static void UpdateCustomGroups(int? userId, int levelId, int repositoryId, List<RepositoryField> groupingFields, bool removeGrouping)
		{
			using (NorneniaDBConnection norneniaDBConnection = ConfigurationFileManager.NorneniaDbConnection)
			{
				IDbTransaction idbTransaction = norneniaDBConnection.BeginTransaction();
				using (NorneniaDBCommand norneniaDBCommand = norneniaDBConnection.CreateCommand(idbTransaction, ""))
				{
					using (NorneniaDBCommand norneniaDBCommand2 = norneniaDBConnection.CreateCommand(idbTransaction, ""))
					{
						string arg = (levelId != 0) ? PackedStringTable.ReadString(1496) : PackedStringTable.ReadString(2128);
						int num = (levelId == 0) ? repositoryId : levelId;
						if (userId != null)
						{
							norneniaDBCommand2.CommandText = string.Format(PackedStringTable.ReadString(2155), new object[]
							{
								ConfigurationFileManager.NorneniaDbSchemaDot,
								norneniaDBCommand2.AddParameterIn(PackedStringTable.ReadString(1496), DbType.Int32, num),
								norneniaDBCommand2.AddParameterIn(PackedStringTable.ReadString(1481), DbType.Int32, userId),
								arg
							});
						}
						else
						{
							norneniaDBCommand2.CommandText = string.Format(PackedStringTable.ReadString(2303), ConfigurationFileManager.NorneniaDbSchemaDot, norneniaDBCommand2.AddParameterIn(PackedStringTable.ReadString(1496), DbType.Int32, num), arg);
						}
						// For a null userId, ToString on the empty nullable gives an empty string,
						// so the key begins with the separator. No cached key has that form, so
						// nothing is removed from the cache.
						string key;
						if (levelId == 0)
						{
							key = userId.ToString() + PackedStringTable.ReadString(390) + repositoryId.ToString();
						}
						else
						{
							key = userId.ToString() + PackedStringTable.ReadString(387) + levelId.ToString();
						}
						// The entry is dropped before the statements run, so readers get null
						// until the delayed reload fills it again. If a statement throws, the
						// entry stays missing until some later reload.
						lock (CustomGroup.syncRoot)
						{
							if (CustomGroup.customLevelGroupingDict.ContainsKey(key))
							{
								CustomGroup.customLevelGroupingDict.Remove(key);
								CustomGroup.customLevelGroupingWithAliasDict.Remove(key);
							}
						}
						// This statement runs for both saving and removing; when removeGrouping is
						// true it is the only statement before the commit.
						norneniaDBCommand2.ExecuteNonQuery();
						// groupingFields is read only on this path, so it must be non-null
						// whenever removeGrouping is false.
						if (!removeGrouping)
						{
							if (userId != null)
							{
								// The field id and position parameters start at 0 and are
								// overwritten for each field before it executes.
								norneniaDBCommand.CommandText = string.Format(PackedStringTable.ReadString(2455), new object[]
								{
									ConfigurationFileManager.NorneniaDbSchemaDot,
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2689), DbType.Int32, num),
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2704), DbType.Int32, 0),
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2719), DbType.Int32, 0),
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(1481), DbType.Int32, userId),
									arg
								});
							}
							else
							{
								norneniaDBCommand.CommandText = string.Format(PackedStringTable.ReadString(2740), new object[]
								{
									ConfigurationFileManager.NorneniaDbSchemaDot,
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2689), DbType.Int32, num),
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2704), DbType.Int32, 0),
									norneniaDBCommand.AddParameterIn(PackedStringTable.ReadString(2719), DbType.Int32, 0),
									arg
								});
							}
							// Positions start at 1, so the first field in the list is written with
							// 1, the second with 2, and so on.
							int num2 = 0;
							foreach (RepositoryField repositoryField in groupingFields)
							{
								num2++;
								norneniaDBCommand.SetParamValue(PackedStringTable.ReadString(2704), repositoryField.RepositoryFieldID);
								norneniaDBCommand.SetParamValue(PackedStringTable.ReadString(2719), num2);
								norneniaDBCommand.ExecuteNonQuery();
							}
						}
						// The reload thread starts only after the commit, so its query sees the
						// new rows. Callers with a null user get no reload.
						idbTransaction.Commit();
						if (userId != null)
						{
							new Thread(new ParameterizedThreadStart(CustomGroup.DelayedReloadAfterUpdate)).Start(userId);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reloads the entire cache no matter which user triggered it. The catch matters because an
		/// unhandled exception on a thread started this way ends the process.
		/// </summary>
		private static void DelayedReloadAfterUpdate(object userId)
		{
			try
			{
				// Waits 2000 ms before reloading.
				Thread.Sleep(2000);
				CustomGroup.LoadCustomGroups();
			}
			catch (Exception ex)
			{
				CustomGroup.log.Error(ex.Message, ex);
			}
		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(PackedStringTable.ReadString(2946));

		/// <summary>
		/// Holds both level entries and repository entries, told apart only by the separator in the
		/// key.
		/// </summary>
		private static Dictionary<string, string> customLevelGroupingDict = new Dictionary<string, string>();

		/// <summary>
		/// Holds only level entries, under the same keys as the plain level strings.
		/// </summary>
		private static Dictionary<string, string> customLevelGroupingWithAliasDict = new Dictionary<string, string>();

		/// <summary>
		/// Guards both dictionaries for the Get methods, the reload and the cache removal in
		/// UpdateCustomGroups.
		/// </summary>
		private static readonly object syncRoot = new object();
	}
}
