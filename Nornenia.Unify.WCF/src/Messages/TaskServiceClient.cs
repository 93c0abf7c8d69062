namespace Messages {
    using Nornenia.Unify.WCF;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    internal class TaskServiceClient : System.ServiceModel.ClientBase<Nornenia.Unify.WCF.AxonivyTaskService.TaskService>, Nornenia.Unify.WCF.AxonivyTaskService.TaskService {
        
        public TaskServiceClient() {
        }
        
        public TaskServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TaskServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TaskServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TaskServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AnalyzePriorityStatisticResponseBody Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzePriorityStatistic(AnalyzePriorityStatisticRequest request) {
            return base.Channel.analyzePriorityStatistic(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.analyzePriorityStatisticResult AnalyzePriorityStatistic(string jsonQuery, string userName, string[] apps) {
            AnalyzePriorityStatisticRequest inValue = new AnalyzePriorityStatisticRequest();
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            AnalyzePriorityStatisticResponseBody retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzePriorityStatistic(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AnalyzePriorityStatisticResponseBody> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzePriorityStatisticAsync(AnalyzePriorityStatisticRequest request) {
            return base.Channel.analyzePriorityStatisticAsync(request);
        }
        
        public System.Threading.Tasks.Task<AnalyzePriorityStatisticResponseBody> AnalyzePriorityStatisticAsync(string jsonQuery, string userName, string[] apps) {
            AnalyzePriorityStatisticRequest inValue = new AnalyzePriorityStatisticRequest();
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzePriorityStatisticAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateTaskNoteResponseBody Nornenia.Unify.WCF.AxonivyTaskService.TaskService.createTaskNote(CreateTaskNoteRequest request) {
            return base.Channel.createTaskNote(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.createTaskNoteResult CreateTaskNote(string user, string message, long taskId) {
            CreateTaskNoteRequest inValue = new CreateTaskNoteRequest();
            inValue.User = user;
            inValue.Message = message;
            inValue.Id = taskId;
            CreateTaskNoteResponseBody retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).createTaskNote(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateTaskNoteResponseBody> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.createTaskNoteAsync(CreateTaskNoteRequest request) {
            return base.Channel.createTaskNoteAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateTaskNoteResponseBody> CreateTaskNoteAsync(string user, string message, long taskId) {
            CreateTaskNoteRequest inValue = new CreateTaskNoteRequest();
            inValue.User = user;
            inValue.Message = message;
            inValue.Id = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).createTaskNoteAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParkTaskResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.parkTask(ParkTaskRequest request) {
            return base.Channel.parkTask(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.parkTaskResult ParkTask(bool flag, string user, long taskId) {
            ParkTaskRequest inValue = new ParkTaskRequest();
            inValue.Flag = flag;
            inValue.User = user;
            inValue.TaskId = taskId;
            ParkTaskResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).parkTask(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParkTaskResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.parkTaskAsync(ParkTaskRequest request) {
            return base.Channel.parkTaskAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParkTaskResult> ParkTaskAsync(bool flag, string user, long taskId) {
            ParkTaskRequest inValue = new ParkTaskRequest();
            inValue.Flag = flag;
            inValue.User = user;
            inValue.TaskId = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).parkTaskAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GroupTaskCategoriesResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findGroupTaskCategories(GroupTaskCategoriesRequest request) {
            return base.Channel.findGroupTaskCategories(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findGroupTaskCategoriesResult FindGroupTaskCategories(string locale, string jsonQuery, string userName, string[] apps) {
            GroupTaskCategoriesRequest inValue = new GroupTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            GroupTaskCategoriesResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findGroupTaskCategories(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GroupTaskCategoriesResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findGroupTaskCategoriesAsync(GroupTaskCategoriesRequest request) {
            return base.Channel.findGroupTaskCategoriesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GroupTaskCategoriesResult> FindGroupTaskCategoriesAsync(string locale, string jsonQuery, string userName, string[] apps) {
            GroupTaskCategoriesRequest inValue = new GroupTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findGroupTaskCategoriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ExpiryStatisticResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzeExpiryStatistic(ExpiryStatisticRequest request) {
            return base.Channel.analyzeExpiryStatistic(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.analyzeExpiryStatisticResult AnalyzeExpiryStatistic(string jsonQuery, string userName, string[] apps) {
            ExpiryStatisticRequest inValue = new ExpiryStatisticRequest();
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            ExpiryStatisticResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzeExpiryStatistic(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExpiryStatisticResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzeExpiryStatisticAsync(ExpiryStatisticRequest request) {
            return base.Channel.analyzeExpiryStatisticAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExpiryStatisticResult> AnalyzeExpiryStatisticAsync(string jsonQuery, string userName, string[] apps) {
            ExpiryStatisticRequest inValue = new ExpiryStatisticRequest();
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzeExpiryStatisticAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SetAdditionalPropertyResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.setAdditionalProperty(SetAdditionalPropertyRequest request) {
            return base.Channel.setAdditionalProperty(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.wsException[] SetAdditionalProperty(string xml, string token, long taskId) {
            SetAdditionalPropertyRequest inValue = new SetAdditionalPropertyRequest();
            inValue.Xml = xml;
            inValue.Token = token;
            inValue.TaskId = taskId;
            SetAdditionalPropertyResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).setAdditionalProperty(inValue);
            return retVal.Errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetAdditionalPropertyResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.setAdditionalPropertyAsync(SetAdditionalPropertyRequest request) {
            return base.Channel.setAdditionalPropertyAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetAdditionalPropertyResult> SetAdditionalPropertyAsync(string xml, string token, long taskId) {
            SetAdditionalPropertyRequest inValue = new SetAdditionalPropertyRequest();
            inValue.Xml = xml;
            inValue.Token = token;
            inValue.TaskId = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).setAdditionalPropertyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PersonalTaskCategoriesResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findPersonalTaskCategories(PersonalTaskCategoriesRequest request) {
            return base.Channel.findPersonalTaskCategories(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findPersonalTaskCategoriesResult FindPersonalTaskCategories(string locale, string jsonQuery, string userName, string[] apps) {
            PersonalTaskCategoriesRequest inValue = new PersonalTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            PersonalTaskCategoriesResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findPersonalTaskCategories(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PersonalTaskCategoriesResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findPersonalTaskCategoriesAsync(PersonalTaskCategoriesRequest request) {
            return base.Channel.findPersonalTaskCategoriesAsync(request);
        }
        
        public System.Threading.Tasks.Task<PersonalTaskCategoriesResult> FindPersonalTaskCategoriesAsync(string locale, string jsonQuery, string userName, string[] apps) {
            PersonalTaskCategoriesRequest inValue = new PersonalTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findPersonalTaskCategoriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CategoriesResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findCategories(CategoriesRequest request) {
            return base.Channel.findCategories(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findCategoriesResult FindCategories(string locale, string jsonQuery, string userName, string[] apps) {
            CategoriesRequest inValue = new CategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            CategoriesResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findCategories(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CategoriesResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findCategoriesAsync(CategoriesRequest request) {
            return base.Channel.findCategoriesAsync(request);
        }
        
        public System.Threading.Tasks.Task<CategoriesResult> FindCategoriesAsync(string locale, string jsonQuery, string userName, string[] apps) {
            CategoriesRequest inValue = new CategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.UserName = userName;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findCategoriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ResetTaskResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.resetTask(ResetTaskRequest request) {
            return base.Channel.resetTask(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.resetTaskResult ResetTask(bool flag, string token, long taskId) {
            ResetTaskRequest inValue = new ResetTaskRequest();
            inValue.Flag = flag;
            inValue.Token = token;
            inValue.TaskId = taskId;
            ResetTaskResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).resetTask(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ResetTaskResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.resetTaskAsync(ResetTaskRequest request) {
            return base.Channel.resetTaskAsync(request);
        }
        
        public System.Threading.Tasks.Task<ResetTaskResult> ResetTaskAsync(bool flag, string token, long taskId) {
            ResetTaskRequest inValue = new ResetTaskRequest();
            inValue.Flag = flag;
            inValue.Token = token;
            inValue.TaskId = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).resetTaskAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DelegateTaskResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.delegateTask(DelegateTaskRequest request) {
            return base.Channel.delegateTask(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.delegateTaskResult DelegateTask(bool flag, Nornenia.Unify.WCF.AxonivyTaskService.ivySecurityMember representative, long taskId) {
            DelegateTaskRequest inValue = new DelegateTaskRequest();
            inValue.Flag = flag;
            inValue.Representative = representative;
            inValue.TaskId = taskId;
            DelegateTaskResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).delegateTask(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DelegateTaskResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.delegateTaskAsync(DelegateTaskRequest request) {
            return base.Channel.delegateTaskAsync(request);
        }
        
        public System.Threading.Tasks.Task<DelegateTaskResult> DelegateTaskAsync(bool flag, Nornenia.Unify.WCF.AxonivyTaskService.ivySecurityMember representative, long taskId) {
            DelegateTaskRequest inValue = new DelegateTaskRequest();
            inValue.Flag = flag;
            inValue.Representative = representative;
            inValue.TaskId = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).delegateTaskAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UnassignedTaskCategoriesResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findUnassignedTaskCategories(UnassignedTaskCategoriesRequest request) {
            return base.Channel.findUnassignedTaskCategories(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findUnassignedTaskCategoriesResult FindUnassignedTaskCategories(string locale, string jsonQuery, string[] apps) {
            UnassignedTaskCategoriesRequest inValue = new UnassignedTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.Apps = apps;
            UnassignedTaskCategoriesResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findUnassignedTaskCategories(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UnassignedTaskCategoriesResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findUnassignedTaskCategoriesAsync(UnassignedTaskCategoriesRequest request) {
            return base.Channel.findUnassignedTaskCategoriesAsync(request);
        }
        
        public System.Threading.Tasks.Task<UnassignedTaskCategoriesResult> FindUnassignedTaskCategoriesAsync(string locale, string jsonQuery, string[] apps) {
            UnassignedTaskCategoriesRequest inValue = new UnassignedTaskCategoriesRequest();
            inValue.Locale = locale;
            inValue.JsonQuery = jsonQuery;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findUnassignedTaskCategoriesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AnalyzeElapsedTimeStatisticResponse Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzeElapsedTimeStatistic(AnalyzeElapsedTimeStatisticRequest request) {
            return base.Channel.analyzeElapsedTimeStatistic(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.analyzeElapsedTimeStatisticResult AnalyzeElapsedTimeStatistic(string application, string[] apps) {
            AnalyzeElapsedTimeStatisticRequest inValue = new AnalyzeElapsedTimeStatisticRequest();
            inValue.Application = application;
            inValue.Apps = apps;
            AnalyzeElapsedTimeStatisticResponse retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzeElapsedTimeStatistic(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AnalyzeElapsedTimeStatisticResponse> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.analyzeElapsedTimeStatisticAsync(AnalyzeElapsedTimeStatisticRequest request) {
            return base.Channel.analyzeElapsedTimeStatisticAsync(request);
        }
        
        public System.Threading.Tasks.Task<AnalyzeElapsedTimeStatisticResponse> AnalyzeElapsedTimeStatisticAsync(string application, string[] apps) {
            AnalyzeElapsedTimeStatisticRequest inValue = new AnalyzeElapsedTimeStatisticRequest();
            inValue.Application = application;
            inValue.Apps = apps;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).analyzeElapsedTimeStatisticAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindTaskNotesResponse Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findTaskNotes(FindTaskNotesRequest request) {
            return base.Channel.findTaskNotes(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findTaskNotesResult FindTaskNotes(long taskId) {
            FindTaskNotesRequest inValue = new FindTaskNotesRequest();
            inValue.TaskId = taskId;
            FindTaskNotesResponse retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findTaskNotes(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindTaskNotesResponse> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findTaskNotesAsync(FindTaskNotesRequest request) {
            return base.Channel.findTaskNotesAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindTaskNotesResponse> FindTaskNotesAsync(long taskId) {
            FindTaskNotesRequest inValue = new FindTaskNotesRequest();
            inValue.TaskId = taskId;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findTaskNotesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SaveResponse Nornenia.Unify.WCF.AxonivyTaskService.TaskService.save(SaveRequest request) {
            return base.Channel.save(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.wsException[] Save(Nornenia.Unify.WCF.AxonivyTaskService.ivyTask ivyTask) {
            SaveRequest inValue = new SaveRequest();
            inValue.Task = ivyTask;
            SaveResponse retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).save(inValue);
            return retVal.Errors;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SaveResponse> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.saveAsync(SaveRequest request) {
            return base.Channel.saveAsync(request);
        }
        
        public System.Threading.Tasks.Task<SaveResponse> SaveAsync(Nornenia.Unify.WCF.AxonivyTaskService.ivyTask ivyTask) {
            SaveRequest inValue = new SaveRequest();
            inValue.Task = ivyTask;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).saveAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TasksByCriteriaResult Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findTasksByCriteria(FindTasksByCriteriaRequest request) {
            return base.Channel.findTasksByCriteria(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.findTasksByCriteriaResult FindTasksByCriteria(bool loadNotes, int startIndex, int resultChunkSize, Nornenia.Unify.WCF.AxonivyTaskService.taskSearchCriteria searchCriteria) {
            FindTasksByCriteriaRequest inValue = new FindTasksByCriteriaRequest();
            inValue.Flag = loadNotes;
            inValue.PageIndex = startIndex;
            inValue.PageSize = resultChunkSize;
            inValue.Criteria = searchCriteria;
            TasksByCriteriaResult retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findTasksByCriteria(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TasksByCriteriaResult> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.findTasksByCriteriaAsync(FindTasksByCriteriaRequest request) {
            return base.Channel.findTasksByCriteriaAsync(request);
        }
        
        public System.Threading.Tasks.Task<TasksByCriteriaResult> FindTasksByCriteriaAsync(bool loadNotes, int startIndex, int resultChunkSize, Nornenia.Unify.WCF.AxonivyTaskService.taskSearchCriteria searchCriteria) {
            FindTasksByCriteriaRequest inValue = new FindTasksByCriteriaRequest();
            inValue.Flag = loadNotes;
            inValue.PageIndex = startIndex;
            inValue.PageSize = resultChunkSize;
            inValue.Criteria = searchCriteria;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).findTasksByCriteriaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CanUserResumeTaskResponse Nornenia.Unify.WCF.AxonivyTaskService.TaskService.canUserResumeTask(CanUserResumeTaskRequest request) {
            return base.Channel.canUserResumeTask(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.canUserResumeTaskResult CanUserResumeTask(long taskId, string username) {
            CanUserResumeTaskRequest inValue = new CanUserResumeTaskRequest();
            inValue.TaskId = taskId;
            inValue.UserName = username;
            CanUserResumeTaskResponse retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).canUserResumeTask(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CanUserResumeTaskResponse> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.canUserResumeTaskAsync(CanUserResumeTaskRequest request) {
            return base.Channel.canUserResumeTaskAsync(request);
        }
        
        public System.Threading.Tasks.Task<CanUserResumeTaskResponse> CanUserResumeTaskAsync(long taskId, string username) {
            CanUserResumeTaskRequest inValue = new CanUserResumeTaskRequest();
            inValue.TaskId = taskId;
            inValue.UserName = username;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).canUserResumeTaskAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CountTasksByCriteriaResponse Nornenia.Unify.WCF.AxonivyTaskService.TaskService.countTasksByCriteria(CountTasksByCriteriaRequest request) {
            return base.Channel.countTasksByCriteria(request);
        }
        
        public Nornenia.Unify.WCF.AxonivyTaskService.countTasksByCriteriaResult CountTasksByCriteria(Nornenia.Unify.WCF.AxonivyTaskService.taskSearchCriteria searchCriteria) {
            CountTasksByCriteriaRequest inValue = new CountTasksByCriteriaRequest();
            inValue.Criteria = searchCriteria;
            CountTasksByCriteriaResponse retVal = ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).countTasksByCriteria(inValue);
            return retVal.Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CountTasksByCriteriaResponse> Nornenia.Unify.WCF.AxonivyTaskService.TaskService.countTasksByCriteriaAsync(CountTasksByCriteriaRequest request) {
            return base.Channel.countTasksByCriteriaAsync(request);
        }
        
        public System.Threading.Tasks.Task<CountTasksByCriteriaResponse> CountTasksByCriteriaAsync(Nornenia.Unify.WCF.AxonivyTaskService.taskSearchCriteria searchCriteria) {
            CountTasksByCriteriaRequest inValue = new CountTasksByCriteriaRequest();
            inValue.Criteria = searchCriteria;
            return ((Nornenia.Unify.WCF.AxonivyTaskService.TaskService)(this)).countTasksByCriteriaAsync(inValue);
        }
    }
}
