/*
 * Picks up pending relocation requests from the job table and rewrites each requested document
 * into new storage, saving a resume point after every document so a stopped or failed request can
 * continue later. Run reads up to 101 pending rows into RelocationJobRequest objects, prepares the
 * hierarchy module and an archive session for the special admin user, and hands each request to
 * RelocateDocuments. RelocateDocuments turns the request into a sorted list of document EIDs,
 * skips those up to the stored resume EID, and rewrites the rest, adding any extra attributes
 * built by FillAdditionsValues. The ErrorCount and Processed counters are shared across requests
 * and copied back to the job description at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.Jobs;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Job;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Utils.Dynamic;

using inPoint.Common.Jobs;

using AutoUnlockJobHost;

using wpcommon;

using workplace;

using workplacecommon;

namespace inPoint.Jobs
{
	[JobInfo("inPoint Relocation Job", "management-jobs.html#inpoint-relocation-job", null)]
	public class RelocationJobWorker:Job
	{
		JobDescription  _jobDesc;
		/// <summary>
		/// Checked before each request and after each document; once false, the current request
		/// goes back to Pending and no further requests start.
		/// </summary>
		bool _canContinue;
		int _errorCount;
		int _processed;
		IJobManagerForJob _jobExecuter;

		private JobManager _jobManager = new JobManager();
		
		private ILog _logger =
			LogManager.GetLogger(Constants.LogNames.JobCategoryNamePrefix + nameof(RelocationJobWorker));

		static SimpleWorkplaceManager _workplaceManager = new SimpleWorkplaceManager();

		public JobDescription JobDesc { get => _jobDesc; private set => _jobDesc = value; }

		public bool CanContinue { get => _canContinue; set => _canContinue = value; }

		public int ErrorCount { get => _errorCount; set => _errorCount = value; }

		public int Processed { get => _processed; set => _processed = value; }

		/// <summary>
		/// Seeds the counters from the description so totals add up across runs, and renames the
		/// logger after the concrete job; Run reads JobDesc and _jobExecuter, so this must be
		/// called first.
		/// </summary>
		public void Init(JobDescription desc, IJobManagerForJob jobExecuter)
		{
			JobDesc = desc;
			_jobExecuter = jobExecuter;
			ErrorCount = desc.CurErrors;
			Processed = desc.Processed;

			_logger = LogManager.GetLogger(Constants.LogNames.JobCategoryNamePrefix + desc.JobName);
		}

		public bool Run()
		{
			bool anyRelocated = false;
			var settings = new List<RelocationJobRequest>();

			// Snapshots of the running totals, so the result line reports only this run's share,
			// e.g. Processed 40 before and 55 after gives 15.
			int created = _processed;
			int finish = _errorCount;
			Stopwatch sw = Stopwatch.StartNew();

			using (var con = ConfigurationFileManager.NorneniaDbConnection)
			using (NorneniaDBCommand cmd = con.CreateCommand())
			{
				// Only client-type jobs in Pending status are selected; requests being processed
				// or already finished are left alone.
				cmd.FormatCommandText(
					@"SELECT job_desc_id, status, settings, settings_file, job_config_xml FROM {0} WHERE job_type = {1} AND status = {2}",
						JobManager.JobColumns.TableName,
						cmd.AddParameterIn(JobManager.JobColumns.job_type, Nornenia.Unify.Common.Job.JobTypes.ClientJob.ToString()),
						cmd.AddParameterIn(JobManager.JobColumns.status, (int)Nornenia.Unify.Common.Job.JobStatus.Pending)
				);
				using (IDataReader rdr = cmd.ExecuteReader())
					while (rdr.Read())
					{
						RelocationJobRequest setting = new RelocationJobRequest();
						try
						{
							setting.JobId = rdr.ConvertValue<int>(0);
							setting.Status = (JobStatus)rdr.ConvertValue<int>(1);
							setting.ItemUri = new ItemURI(rdr.GetValue<string>(2));
							// The settings XML comes from the settings_file column, with
							// RelocationJobSetting.CreateDefault passed as the fallback.
							setting.Settings = SerializationHelper.ReadSettingsXML<RelocationJobSetting>(rdr.GetValue<byte[]>(3), RelocationJobSetting.CreateDefault);
							// job_config_xml holds the text EID of the last relocated document,
							// which is the resume point.
							setting.Resume = rdr.GetValue<String>(4);
							settings.Add(setting);

							// The check follows the Add, so a batch holds up to 101 requests and
							// the rest wait for a later run.
							if (settings.Count > 100) break;
						}
						catch (Exception ex)
						{
							ErrorCount++;
							string msg = string.Format("Error: {0}", ex.Message);
							_jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, "RelocationJobSetting=" + setting.JobId.ToString(), "FillList", msg);
							// A JobId of zero means the row failed before its id was read, so
							// there is no job row to mark as failed.
							if (setting.JobId != 0)
								_jobManager.SaveDone(setting.JobId, false, msg);
						}
					}
			}

			if (settings.Count > 0)
			{
				_logger.InfoFormat("Starting Job {0}(todo {1})", JobDesc.JobName, settings.Count);
				// The shared module instance is reused when present; otherwise a new one is
				// initialized against the static workplace manager.
				HierarchyModule.HierarchyModule module = HierarchyModule.HierarchyModule.Instance;
				if (module == null)
				{
					module = new HierarchyModule.HierarchyModule();
					module.initialized(_workplaceManager
						, HierarchyModule.HierarchyModule.ModuleInitializedBy.necLes, true);
				}

				HierarchyModule.HierarchyModule m = new HierarchyModule.HierarchyModule();
				var norneniaArchive = NorneniaArchiveConnect.GetNorneniaArchive(NorneniaArchiveConnect.FindUserByName(UserModule.SecurityAdminProxy.SPECIAL_ADMIN_USER), null);

				int reldocumentsCount = 0;

				foreach (var current in settings)
				{
					anyRelocated = true;
					if (!CanContinue) break;
					RelocateDocuments(module, norneniaArchive, current);
					reldocumentsCount++;
				}

				sw.Stop();
				string resultFmt = @"JobResult: Relocated {0} Processed Source Items {1} Errors {2} Time {3}:{4}";
				// Whole seconds are split into two-digit minutes and seconds, e.g. 125 seconds
				// gives 02:05.
				int elapsed = (int)sw.Elapsed.TotalSeconds;

				String result = string.Format(resultFmt, new object[]{
					reldocumentsCount, _processed - created, _errorCount - finish,
					(elapsed / 60).ToString("D2"),
					(elapsed % 60).ToString("D2")});

				// The summary goes out through LogError under the JobResult context, then the
				// counters are copied back into the job description.
				_jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, null, "JobResult", result);
				JobDesc.CurErrors = _errorCount;
				JobDesc.Processed = _processed;

			}
			else
			{
				_logger.InfoFormat("Job {0} has no work", JobDesc.JobName);
			}

			return anyRelocated;
		}

		/// <summary>
		/// Exceptions do not leave this method: each is counted, logged, and saved along with the
		/// last resume EID so the request can continue from there, and Run moves on to the next
		/// request.
		/// </summary>
		internal void RelocateDocuments(HierarchyModule.HierarchyModule module, INorneniaArchive norneniaArchive, RelocationJobRequest current)
		{
			try
			{
				List<EID> eids = null;

				// A URI that names one document relocates only that document; any other URI is
				// expanded by the hierarchy module to every document under it, sorted so the
				// binary search below works and the order stays stable between runs.
				if (current.ItemUri != null && current.ItemUri.HasEid)
				{
					eids = new List<EID>();
					eids.Add(current.ItemUri.Eid);
				}
				else
				{
					eids = module.FindAllDocuments(current.ItemUri, true, true);
					eids.Sort();
				}

				int lastEid = 0;
				EID e2 = EID.TryParse(current.Resume);

				if (e2 != null)
				{
					// Work restarts after the last completed EID: if it sits at index 3,
					// processing starts at 4; if it is no longer in the list, ~found is the index
					// of the first larger EID.
					int found = eids.BinarySearch(e2);
					if (found >= 0)
					{
						lastEid = found + 1;
					}
					else
					{
						lastEid = ~found;
					}
					_logger.DebugFormat("RelocationJob: {0} found eid {1} at {2} of {3}(next will start with eid {4})", new object[]{current.JobId, found, e2});
				}

				// One prepared update is reused for every document; it marks the request
				// Processing and writes the latest resume EID into job_config_xml.
				using (var con = ConfigurationFileManager.NorneniaDbConnection)
				using (var up = con.CreateUpdate(null, JobManager.JobColumns.TableName))
				{
					up.AddCondition(JobManager.JobColumns.job_desc_id, Nornenia.Utils.Dynamic.CriteriaOperator.EqualTo, current.JobId);
					up.AddSet(JobManager.JobColumns.status, (int)JobStatus.Processing);
					up.AddSet(JobManager.JobColumns.job_config_xml, current.Resume);
					up.Prepare();
					RelocationJobSetting settings = current.Settings;
					for (int i = lastEid; i < eids.Count; i++)
					{
						var eid = eids[i];
					
						_logger.InfoFormat("RelocationJob: {0} Starting with {1}/{2} {3}", current.JobId, i, eid);
						List<int> versionNumbers = null;

						// With KeepVersions the document's version numbers are passed in ascending
						// order; otherwise null is passed.
						if (settings.KeepVersions)
						{
							var verionDesc = norneniaArchive.VersionListDesc(eid);
							versionNumbers = verionDesc.Select(d => d.Version).ToList();
							versionNumbers.Sort();
						}

						List<DescValue> additions = FillAdditionsValues(settings, norneniaArchive, eid);
						var eidNew = norneniaArchive.RewriteDocument(eid, versionNumbers
							, settings.RetentionTimeMonths, settings.StorageSchemeId, additions);

						// The resume point is saved right after each rewrite, so a failure on the
						// next document resumes after this one.
						current.Resume = eid.TextEid;
						up.SetParamValue(JobManager.JobColumns.job_config_xml.Name, current.Resume);
						int rows = up.Execute();
						Processed++;
						_logger.InfoFormat("RelocationJob: {0} src {1}/{2} {3} created {4}"
							, new object[] { current.JobId, i, eid, eidNew});

						if (!CanContinue)
						{
							_logger.InfoFormat("RelocationJob {0} is stopping. No errors have occurred.", current.JobId);
							// Setting the status back to Pending lets the next Run select the
							// request again and continue from the saved EID.
							up.SetParamValue(JobManager.JobColumns.status.Name, (int)JobStatus.Pending);
							up.Execute();
							return;
						}
					}

					// Reached only when every remaining document was rewritten; marks the request
					// as done and successful.
					_jobManager.SaveDone(current.JobId, true, String.Format(@"Fnished(no_of_src {0})", eids.Count));
				}
			}
			catch (Exception ex)
			{
				ErrorCount++;
				string msg = String.Format(@"Error for rel_job {0}: {1}", current.JobId, ex.Message);
				this._jobExecuter.LogError(JobDesc.JobId, ErrorCount, Processed, "RelocationJobSetting=" + current.JobId, "RelocateDocument", msg);

				_jobManager.SaveResume(current.JobId, current.Resume, ex.Message);
			}
		}

		List<DescValue> FillAdditionsValues(RelocationJobSetting settings, INorneniaArchive norneniaArchive, EID eid)
		{
			// Returns null rather than an empty list when no additional attributes are configured.
			if (settings.AdditionalAttributes == null
				|| settings.AdditionalAttributes.Count == 0)
				return null;

			List<DescValue> additionals = new List<DescValue>(settings.AdditionalAttributes.Count);

			var props = norneniaArchive.DocTemplate(eid.Archive, eid.ArchiveUnit).UserProps;
			foreach (var s in settings.AdditionalAttributes)
			{
				// Each configured value is looked up by name among the archive unit template's
				// user properties and converted with Convert.ChangeType to that property's type; a
				// conversion failure throws and is handled by the caller's catch.
				var docValue = props[s.Name];
				DescValue value = new DescValue(s.Name
					, Convert.ChangeType(s.Value, docValue.Type)
					, docValue.Type);
				additionals.Add(value);
			}
			return additionals;
		}
	}
}
