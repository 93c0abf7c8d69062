using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Axonivy.Stub
{
    /// <summary>Tasks, process starts and web-service starts the engine answers with.</summary>
    public class EngineData
    {
        public List<EngineTask> Tasks { get; set; } = new List<EngineTask>();
        public List<EngineProcess> Processes { get; set; } = new List<EngineProcess>();
        public List<string> WebServiceStarts { get; set; } = new List<string>();
        public List<StartedWorkflow> Started { get; } = new List<StartedWorkflow>();

        public static EngineData Load(string path)
        {
            return JsonConvert.DeserializeObject<EngineData>(File.ReadAllText(path)) ?? new EngineData();
        }

        /// <summary>Tasks of the given applications (all when none given) that the user works on or may activate.</summary>
        public List<EngineTask> FindTasks(ICollection<string> applications, string userName)
        {
            lock (this)
            {
                return Tasks.Where(t => InApps(t.ApplicationName, applications) && t.IsFor(userName)).ToList();
            }
        }

        public List<EngineProcess> FindProcesses(ICollection<string> applications, string userName)
        {
            lock (this)
            {
                return Processes.Where(p => InApps(p.ApplicationName, applications)
                    && (p.Users == null || p.Users.Count == 0 || p.Users.Contains(userName ?? string.Empty, StringComparer.OrdinalIgnoreCase))).ToList();
            }
        }

        /// <summary>Records the start and opens a task for the starting user in the process's application.</summary>
        public StartedWorkflow Start(string workflowName, string userName, string[] itemUris, Dictionary<string, string> properties, string extendedProperties)
        {
            lock (this)
            {
                EngineProcess process = Processes.FirstOrDefault(p => string.Equals(p.Name, workflowName, StringComparison.OrdinalIgnoreCase));
                long caseId = 1000 + Started.Count + 1;
                var started = new StartedWorkflow
                {
                    CaseId = caseId,
                    WorkflowName = workflowName,
                    UserName = userName,
                    ItemUris = itemUris ?? new string[0],
                    Properties = properties,
                    ExtendedProperties = extendedProperties,
                    StartedAt = DateTime.Now
                };
                Started.Add(started);
                long taskId = Tasks.Count == 0 ? 1 : Tasks.Max(t => t.Id) + 1;
                Tasks.Add(new EngineTask
                {
                    Id = taskId,
                    Name = workflowName,
                    Description = process?.Description,
                    State = "SUSPENDED",
                    Priority = "NORMAL",
                    ExpiryPriority = "NORMAL",
                    ApplicationName = process?.ApplicationName,
                    ActivatorName = userName,
                    CaseId = caseId,
                    CaseName = workflowName,
                    CaseState = "RUNNING",
                    CasePriority = "NORMAL",
                    CaseCreatorUserName = userName,
                    CaseStartTimestamp = started.StartedAt,
                    StartTimestamp = started.StartedAt,
                    FullRequestPath = process?.FullRequestPath
                });
                return started;
            }
        }

        private static bool InApps(string app, ICollection<string> applications)
        {
            return applications == null || applications.Count == 0 || applications.Contains(app ?? string.Empty, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class EngineTask
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DisplayDescriptionTemplate { get; set; }
        public string State { get; set; }
        public string Priority { get; set; }
        public string ExpiryPriority { get; set; }
        public DateTime StartTimestamp { get; set; }
        public DateTime? ExpiryTimestamp { get; set; }
        public string ActivatorName { get; set; }
        public string WorkerUserName { get; set; }
        public string WorkerFullName { get; set; }
        public string ApplicationName { get; set; }
        public string FullRequestPath { get; set; }
        public long CaseId { get; set; }
        public string CaseName { get; set; }
        public string CaseDescription { get; set; }
        public string CaseState { get; set; }
        public string CasePriority { get; set; }
        public string CaseCreatorUserName { get; set; }
        public DateTime CaseStartTimestamp { get; set; }

        public bool IsFor(string userName)
        {
            return string.Equals(ActivatorName, userName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(WorkerUserName, userName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class EngineProcess
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string FullRequestPath { get; set; }
        public string ApplicationName { get; set; }
        /// <summary>Users who may start it; empty = everybody.</summary>
        public List<string> Users { get; set; }
    }

    public class StartedWorkflow
    {
        public long CaseId { get; set; }
        public string WorkflowName { get; set; }
        public string UserName { get; set; }
        public string[] ItemUris { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public string ExtendedProperties { get; set; }
        public DateTime StartedAt { get; set; }
    }
}
