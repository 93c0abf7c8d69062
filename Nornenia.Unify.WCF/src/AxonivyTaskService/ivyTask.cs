namespace Nornenia.Unify.WCF.AxonivyTaskService {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://addon.ws.ivy.ch/")]
    public class ivyTask : compositeObject {
        
        private string activatorFullNameField;
        
        private string activatorNameField;
        
        private string applicationNameField;
        
        private string businessCreatorUserField;
        
        private System.DateTime businessMileStoneTimestampField;
        
        private bool businessMileStoneTimestampFieldSpecified;
        
        private bool canChangeDescriptionField;
        
        private bool canChangeDescriptionFieldSpecified;
        
        private bool canChangeExpiryField;
        
        private bool canChangeExpiryFieldSpecified;
        
        private bool canChangeNameField;
        
        private bool canChangeNameFieldSpecified;
        
        private bool canChangePriorityField;
        
        private bool canChangePriorityFieldSpecified;
        
        private bool canDelegateField;
        
        private bool canDelegateFieldSpecified;
        
        private bool canParkField;
        
        private bool canParkFieldSpecified;
        
        private bool canResetField;
        
        private bool canResetFieldSpecified;
        
        private bool canResumeField;
        
        private bool canResumeFieldSpecified;
        
        private int caseBusinessCorrespondentIdField;
        
        private bool caseBusinessCorrespondentIdFieldSpecified;
        
        private string caseBusinessCreatorUserField;
        
        private string caseBusinessMainContactDocumentDatabaseCodeField;
        
        private string caseBusinessMainContactFolderIdField;
        
        private int caseBusinessMainContactIdField;
        
        private bool caseBusinessMainContactIdFieldSpecified;
        
        private string caseBusinessMainContactNameField;
        
        private string caseBusinessMainContactTypeField;
        
        private System.DateTime caseBusinessMilestoneTimestampField;
        
        private bool caseBusinessMilestoneTimestampFieldSpecified;
        
        private string caseBusinessObjectCodeField;

        private string caseBusinessObjectDocumentDatabaseCodeField;
        
        private string caseBusinessObjectFolderIdField;
        
        private string caseBusinessObjectNameField;
        
        private string caseBusinessPriorityField;
        
        private System.DateTime caseBusinessStartTimestampField;
        
        private bool caseBusinessStartTimestampFieldSpecified;
        
        private string caseCreatorUserNameField;
        
        private float caseCustomDecimalField1Field;
        
        private bool caseCustomDecimalField1FieldSpecified;
        
        private float caseCustomDecimalField2Field;
        
        private bool caseCustomDecimalField2FieldSpecified;
        
        private float caseCustomDecimalField3Field;
        
        private bool caseCustomDecimalField3FieldSpecified;
        
        private float caseCustomDecimalField4Field;
        
        private bool caseCustomDecimalField4FieldSpecified;
        
        private float caseCustomDecimalField5Field;
        
        private bool caseCustomDecimalField5FieldSpecified;
        
        private System.DateTime caseCustomTimestampField1Field;
        
        private bool caseCustomTimestampField1FieldSpecified;
        
        private System.DateTime caseCustomTimestampField2Field;
        
        private bool caseCustomTimestampField2FieldSpecified;
        
        private System.DateTime caseCustomTimestampField3Field;
        
        private bool caseCustomTimestampField3FieldSpecified;
        
        private System.DateTime caseCustomTimestampField4Field;
        
        private bool caseCustomTimestampField4FieldSpecified;
        
        private System.DateTime caseCustomTimestampField5Field;
        
        private bool caseCustomTimestampField5FieldSpecified;
        
        private string caseCustomVarCharField1Field;
        
        private string caseCustomVarCharField2Field;
        
        private string caseCustomVarCharField3Field;
        
        private string caseCustomVarCharField4Field;
        
        private string caseCustomVarCharField5Field;
        
        private string caseDescriptionField;
        
        private System.DateTime caseEndTimestampField;
        
        private bool caseEndTimestampFieldSpecified;
        
        private long caseIdField;
        
        private bool caseIdFieldSpecified;
        
        private string caseNameField;
        
        private string casePriorityField;
        
        private string caseProcessCategoryCodeField;
        
        private string caseProcessCategoryNameField;
        
        private string caseProcessCodeField;
        
        private string caseProcessNameField;
        
        private string caseShowDetailLinkField;
        
        private System.DateTime caseStartTimestampField;
        
        private bool caseStartTimestampFieldSpecified;
        
        private string caseStateField;
        
        private string caseSubTypeCodeField;
        
        private string caseSubTypeNameField;
        
        private string caseTypeCodeField;
        
        private string caseTypeNameField;
        
        private float customDecimalField1Field;
        
        private bool customDecimalField1FieldSpecified;
        
        private float customDecimalField2Field;
        
        private bool customDecimalField2FieldSpecified;
        
        private float customDecimalField3Field;
        
        private bool customDecimalField3FieldSpecified;
        
        private float customDecimalField4Field;
        
        private bool customDecimalField4FieldSpecified;
        
        private float customDecimalField5Field;
        
        private bool customDecimalField5FieldSpecified;
        
        private System.DateTime customTimestampField1Field;
        
        private bool customTimestampField1FieldSpecified;
        
        private System.DateTime customTimestampField2Field;
        
        private bool customTimestampField2FieldSpecified;
        
        private System.DateTime customTimestampField3Field;
        
        private bool customTimestampField3FieldSpecified;
        
        private System.DateTime customTimestampField4Field;
        
        private bool customTimestampField4FieldSpecified;
        
        private System.DateTime customTimestampField5Field;
        
        private bool customTimestampField5FieldSpecified;
        
        private string customVarCharField1Field;
        
        private string customVarCharField2Field;
        
        private string customVarCharField3Field;
        
        private string customVarCharField4Field;
        
        private string customVarCharField5Field;
        
        private System.DateTime delayTimestampField;
        
        private bool delayTimestampFieldSpecified;
        
        private string descriptionField;

        private string displayDescriptionTemplateField;
        
        private string displayNameTemplateField;
        
        private System.DateTime endTimestampField;
        
        private bool endTimestampFieldSpecified;
        
        private string expireActivatorFullNameField;
        
        private string expireActivatorNameField;
        
        private string expirePriorityField;
        
        private string expireTaskStartElementPidField;
        
        private System.DateTime expireTimestampField;
        
        private bool expireTimestampFieldSpecified;
        
        private string fullRequestPathField;
        
        private bool hasMoreActionsField;
        
        private bool hasMoreActionsFieldSpecified;
        
        private long idField;
        
        private bool idFieldSpecified;
        
        private bool isExpiredField;
        
        private bool isExpiredFieldSpecified;
        
        private ivyNote[] ivyNotesField;
        
        private string kindCodeField;
        
        private string kindNameField;
        
        private string nameField;
        
        private string originalActivatorFullNameField;
        
        private string originalActivatorNameField;
        
        private string originalPriorityField;
        
        private string priorityField;
        
        private System.DateTime startTimestampField;
        
        private bool startTimestampFieldSpecified;
        
        private string stateField;
        
        private int technicalCaseBusinessCorrespondentIdField;
        
        private bool technicalCaseBusinessCorrespondentIdFieldSpecified;
        
        private string technicalCaseBusinessCreatorUserField;
        
        private string technicalCaseBusinessMainContactDocumentDatabaseCodeField;
        
        private string technicalCaseBusinessMainContactFolderIdField;
        
        private int technicalCaseBusinessMainContactIdField;
        
        private bool technicalCaseBusinessMainContactIdFieldSpecified;
        
        private string technicalCaseBusinessMainContactNameField;
        
        private string technicalCaseBusinessMainContactTypeField;
        
        private System.DateTime technicalCaseBusinessMilestoneTimestampField;
        
        private bool technicalCaseBusinessMilestoneTimestampFieldSpecified;
        
        private string technicalCaseBusinessObjectCodeField;
        
        private string technicalCaseBusinessObjectDocumentDatabaseCodeField;
        
        private string technicalCaseBusinessObjectFolderIdField;
        
        private string technicalCaseBusinessObjectNameField;
        
        private string technicalCaseBusinessPriorityField;
        
        private System.DateTime technicalCaseBusinessStartTimestampField;
        
        private bool technicalCaseBusinessStartTimestampFieldSpecified;
        
        private string technicalCaseCreatorUserNameField;
        
        private float technicalCaseCustomDecimalField1Field;
        
        private bool technicalCaseCustomDecimalField1FieldSpecified;
        
        private float technicalCaseCustomDecimalField2Field;
        
        private bool technicalCaseCustomDecimalField2FieldSpecified;
        
        private float technicalCaseCustomDecimalField3Field;
        
        private bool technicalCaseCustomDecimalField3FieldSpecified;
        
        private float technicalCaseCustomDecimalField4Field;
        
        private bool technicalCaseCustomDecimalField4FieldSpecified;
        
        private float technicalCaseCustomDecimalField5Field;
        
        private bool technicalCaseCustomDecimalField5FieldSpecified;
        
        private System.DateTime technicalCaseCustomTimestampField1Field;
        
        private bool technicalCaseCustomTimestampField1FieldSpecified;
        
        private System.DateTime technicalCaseCustomTimestampField2Field;
        
        private bool technicalCaseCustomTimestampField2FieldSpecified;
        
        private System.DateTime technicalCaseCustomTimestampField3Field;
        
        private bool technicalCaseCustomTimestampField3FieldSpecified;
        
        private System.DateTime technicalCaseCustomTimestampField4Field;
        
        private bool technicalCaseCustomTimestampField4FieldSpecified;
        
        private System.DateTime technicalCaseCustomTimestampField5Field;
        
        private bool technicalCaseCustomTimestampField5FieldSpecified;
        
        private string technicalCaseCustomVarCharField1Field;
        
        private string technicalCaseCustomVarCharField2Field;
        
        private string technicalCaseCustomVarCharField3Field;
        
        private string technicalCaseCustomVarCharField4Field;
        
        private string technicalCaseCustomVarCharField5Field;
        
        private string technicalCaseDescriptionField;
        
        private System.DateTime technicalCaseEndTimestampField;
        
        private bool technicalCaseEndTimestampFieldSpecified;
        
        private long technicalCaseIdField;
        
        private bool technicalCaseIdFieldSpecified;
        
        private string technicalCaseNameField;
        
        private string technicalCasePriorityField;
        
        private string technicalCaseProcessCategoryCodeField;
        
        private string technicalCaseProcessCategoryNameField;
        
        private string technicalCaseProcessCodeField;
        
        private string technicalCaseProcessNameField;
        
        private System.DateTime technicalCaseStartTimestampField;
        
        private bool technicalCaseStartTimestampFieldSpecified;
        
        private string technicalCaseStateField;
        
        private string technicalCaseSubTypeCodeField;
        
        private string technicalCaseSubTypeNameField;
        
        private string technicalCaseTypeCodeField;
        
        private string technicalCaseTypeNameField;
        
        private string workerFullNameField;
        
        private string workerUserNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string activatorFullName {
            get {
                return this.activatorFullNameField;
            }
            set {
                this.activatorFullNameField = value;
                this.RaisePropertyChanged("activatorFullName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string activatorName {
            get {
                return this.activatorNameField;
            }
            set {
                this.activatorNameField = value;
                this.RaisePropertyChanged("activatorName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string applicationName {
            get {
                return this.applicationNameField;
            }
            set {
                this.applicationNameField = value;
                this.RaisePropertyChanged("applicationName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        public string businessCreatorUser {
            get {
                return this.businessCreatorUserField;
            }
            set {
                this.businessCreatorUserField = value;
                this.RaisePropertyChanged("businessCreatorUser");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=4)]
        public System.DateTime businessMileStoneTimestamp {
            get {
                return this.businessMileStoneTimestampField;
            }
            set {
                this.businessMileStoneTimestampField = value;
                this.RaisePropertyChanged("businessMileStoneTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool businessMileStoneTimestampSpecified {
            get {
                return this.businessMileStoneTimestampFieldSpecified;
            }
            set {
                this.businessMileStoneTimestampFieldSpecified = value;
                this.RaisePropertyChanged("businessMileStoneTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=5)]
        public bool canChangeDescription {
            get {
                return this.canChangeDescriptionField;
            }
            set {
                this.canChangeDescriptionField = value;
                this.RaisePropertyChanged("canChangeDescription");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangeDescriptionSpecified {
            get {
                return this.canChangeDescriptionFieldSpecified;
            }
            set {
                this.canChangeDescriptionFieldSpecified = value;
                this.RaisePropertyChanged("canChangeDescriptionSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=6)]
        public bool canChangeExpiry {
            get {
                return this.canChangeExpiryField;
            }
            set {
                this.canChangeExpiryField = value;
                this.RaisePropertyChanged("canChangeExpiry");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangeExpirySpecified {
            get {
                return this.canChangeExpiryFieldSpecified;
            }
            set {
                this.canChangeExpiryFieldSpecified = value;
                this.RaisePropertyChanged("canChangeExpirySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=7)]
        public bool canChangeName {
            get {
                return this.canChangeNameField;
            }
            set {
                this.canChangeNameField = value;
                this.RaisePropertyChanged("canChangeName");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangeNameSpecified {
            get {
                return this.canChangeNameFieldSpecified;
            }
            set {
                this.canChangeNameFieldSpecified = value;
                this.RaisePropertyChanged("canChangeNameSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=8)]
        public bool canChangePriority {
            get {
                return this.canChangePriorityField;
            }
            set {
                this.canChangePriorityField = value;
                this.RaisePropertyChanged("canChangePriority");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangePrioritySpecified {
            get {
                return this.canChangePriorityFieldSpecified;
            }
            set {
                this.canChangePriorityFieldSpecified = value;
                this.RaisePropertyChanged("canChangePrioritySpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=9)]
        public bool canDelegate {
            get {
                return this.canDelegateField;
            }
            set {
                this.canDelegateField = value;
                this.RaisePropertyChanged("canDelegate");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canDelegateSpecified {
            get {
                return this.canDelegateFieldSpecified;
            }
            set {
                this.canDelegateFieldSpecified = value;
                this.RaisePropertyChanged("canDelegateSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=10)]
        public bool canPark {
            get {
                return this.canParkField;
            }
            set {
                this.canParkField = value;
                this.RaisePropertyChanged("canPark");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canParkSpecified {
            get {
                return this.canParkFieldSpecified;
            }
            set {
                this.canParkFieldSpecified = value;
                this.RaisePropertyChanged("canParkSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=11)]
        public bool canReset {
            get {
                return this.canResetField;
            }
            set {
                this.canResetField = value;
                this.RaisePropertyChanged("canReset");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canResetSpecified {
            get {
                return this.canResetFieldSpecified;
            }
            set {
                this.canResetFieldSpecified = value;
                this.RaisePropertyChanged("canResetSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=12)]
        public bool canResume {
            get {
                return this.canResumeField;
            }
            set {
                this.canResumeField = value;
                this.RaisePropertyChanged("canResume");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canResumeSpecified {
            get {
                return this.canResumeFieldSpecified;
            }
            set {
                this.canResumeFieldSpecified = value;
                this.RaisePropertyChanged("canResumeSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=13)]
        public int caseBusinessCorrespondentId {
            get {
                return this.caseBusinessCorrespondentIdField;
            }
            set {
                this.caseBusinessCorrespondentIdField = value;
                this.RaisePropertyChanged("caseBusinessCorrespondentId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseBusinessCorrespondentIdSpecified {
            get {
                return this.caseBusinessCorrespondentIdFieldSpecified;
            }
            set {
                this.caseBusinessCorrespondentIdFieldSpecified = value;
                this.RaisePropertyChanged("caseBusinessCorrespondentIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=14)]
        public string caseBusinessCreatorUser {
            get {
                return this.caseBusinessCreatorUserField;
            }
            set {
                this.caseBusinessCreatorUserField = value;
                this.RaisePropertyChanged("caseBusinessCreatorUser");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=15)]
        public string caseBusinessMainContactDocumentDatabaseCode {
            get {
                return this.caseBusinessMainContactDocumentDatabaseCodeField;
            }
            set {
                this.caseBusinessMainContactDocumentDatabaseCodeField = value;
                this.RaisePropertyChanged("caseBusinessMainContactDocumentDatabaseCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=16)]
        public string caseBusinessMainContactFolderId {
            get {
                return this.caseBusinessMainContactFolderIdField;
            }
            set {
                this.caseBusinessMainContactFolderIdField = value;
                this.RaisePropertyChanged("caseBusinessMainContactFolderId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=17)]
        public int caseBusinessMainContactId {
            get {
                return this.caseBusinessMainContactIdField;
            }
            set {
                this.caseBusinessMainContactIdField = value;
                this.RaisePropertyChanged("caseBusinessMainContactId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseBusinessMainContactIdSpecified {
            get {
                return this.caseBusinessMainContactIdFieldSpecified;
            }
            set {
                this.caseBusinessMainContactIdFieldSpecified = value;
                this.RaisePropertyChanged("caseBusinessMainContactIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=18)]
        public string caseBusinessMainContactName {
            get {
                return this.caseBusinessMainContactNameField;
            }
            set {
                this.caseBusinessMainContactNameField = value;
                this.RaisePropertyChanged("caseBusinessMainContactName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=19)]
        public string caseBusinessMainContactType {
            get {
                return this.caseBusinessMainContactTypeField;
            }
            set {
                this.caseBusinessMainContactTypeField = value;
                this.RaisePropertyChanged("caseBusinessMainContactType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=20)]
        public System.DateTime caseBusinessMilestoneTimestamp {
            get {
                return this.caseBusinessMilestoneTimestampField;
            }
            set {
                this.caseBusinessMilestoneTimestampField = value;
                this.RaisePropertyChanged("caseBusinessMilestoneTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseBusinessMilestoneTimestampSpecified {
            get {
                return this.caseBusinessMilestoneTimestampFieldSpecified;
            }
            set {
                this.caseBusinessMilestoneTimestampFieldSpecified = value;
                this.RaisePropertyChanged("caseBusinessMilestoneTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=21)]
        public string caseBusinessObjectCode {
            get {
                return this.caseBusinessObjectCodeField;
            }
            set {
                this.caseBusinessObjectCodeField = value;
                this.RaisePropertyChanged("caseBusinessObjectCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=22)]
        public string caseBusinessObjectDocumentDatabaseCode {
            get {
                return this.caseBusinessObjectDocumentDatabaseCodeField;
            }
            set {
                this.caseBusinessObjectDocumentDatabaseCodeField = value;
                this.RaisePropertyChanged("caseBusinessObjectDocumentDatabaseCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=23)]
        public string caseBusinessObjectFolderId {
            get {
                return this.caseBusinessObjectFolderIdField;
            }
            set {
                this.caseBusinessObjectFolderIdField = value;
                this.RaisePropertyChanged("caseBusinessObjectFolderId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=24)]
        public string caseBusinessObjectName {
            get {
                return this.caseBusinessObjectNameField;
            }
            set {
                this.caseBusinessObjectNameField = value;
                this.RaisePropertyChanged("caseBusinessObjectName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=25)]
        public string caseBusinessPriority {
            get {
                return this.caseBusinessPriorityField;
            }
            set {
                this.caseBusinessPriorityField = value;
                this.RaisePropertyChanged("caseBusinessPriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=26)]
        public System.DateTime caseBusinessStartTimestamp {
            get {
                return this.caseBusinessStartTimestampField;
            }
            set {
                this.caseBusinessStartTimestampField = value;
                this.RaisePropertyChanged("caseBusinessStartTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseBusinessStartTimestampSpecified {
            get {
                return this.caseBusinessStartTimestampFieldSpecified;
            }
            set {
                this.caseBusinessStartTimestampFieldSpecified = value;
                this.RaisePropertyChanged("caseBusinessStartTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=27)]
        public string caseCreatorUserName {
            get {
                return this.caseCreatorUserNameField;
            }
            set {
                this.caseCreatorUserNameField = value;
                this.RaisePropertyChanged("caseCreatorUserName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=28)]
        public float caseCustomDecimalField1 {
            get {
                return this.caseCustomDecimalField1Field;
            }
            set {
                this.caseCustomDecimalField1Field = value;
                this.RaisePropertyChanged("caseCustomDecimalField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomDecimalField1Specified {
            get {
                return this.caseCustomDecimalField1FieldSpecified;
            }
            set {
                this.caseCustomDecimalField1FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomDecimalField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=29)]
        public float caseCustomDecimalField2 {
            get {
                return this.caseCustomDecimalField2Field;
            }
            set {
                this.caseCustomDecimalField2Field = value;
                this.RaisePropertyChanged("caseCustomDecimalField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomDecimalField2Specified {
            get {
                return this.caseCustomDecimalField2FieldSpecified;
            }
            set {
                this.caseCustomDecimalField2FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomDecimalField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=30)]
        public float caseCustomDecimalField3 {
            get {
                return this.caseCustomDecimalField3Field;
            }
            set {
                this.caseCustomDecimalField3Field = value;
                this.RaisePropertyChanged("caseCustomDecimalField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomDecimalField3Specified {
            get {
                return this.caseCustomDecimalField3FieldSpecified;
            }
            set {
                this.caseCustomDecimalField3FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomDecimalField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=31)]
        public float caseCustomDecimalField4 {
            get {
                return this.caseCustomDecimalField4Field;
            }
            set {
                this.caseCustomDecimalField4Field = value;
                this.RaisePropertyChanged("caseCustomDecimalField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomDecimalField4Specified {
            get {
                return this.caseCustomDecimalField4FieldSpecified;
            }
            set {
                this.caseCustomDecimalField4FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomDecimalField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=32)]
        public float caseCustomDecimalField5 {
            get {
                return this.caseCustomDecimalField5Field;
            }
            set {
                this.caseCustomDecimalField5Field = value;
                this.RaisePropertyChanged("caseCustomDecimalField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomDecimalField5Specified {
            get {
                return this.caseCustomDecimalField5FieldSpecified;
            }
            set {
                this.caseCustomDecimalField5FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomDecimalField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=33)]
        public System.DateTime caseCustomTimestampField1 {
            get {
                return this.caseCustomTimestampField1Field;
            }
            set {
                this.caseCustomTimestampField1Field = value;
                this.RaisePropertyChanged("caseCustomTimestampField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomTimestampField1Specified {
            get {
                return this.caseCustomTimestampField1FieldSpecified;
            }
            set {
                this.caseCustomTimestampField1FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomTimestampField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=34)]
        public System.DateTime caseCustomTimestampField2 {
            get {
                return this.caseCustomTimestampField2Field;
            }
            set {
                this.caseCustomTimestampField2Field = value;
                this.RaisePropertyChanged("caseCustomTimestampField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomTimestampField2Specified {
            get {
                return this.caseCustomTimestampField2FieldSpecified;
            }
            set {
                this.caseCustomTimestampField2FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomTimestampField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=35)]
        public System.DateTime caseCustomTimestampField3 {
            get {
                return this.caseCustomTimestampField3Field;
            }
            set {
                this.caseCustomTimestampField3Field = value;
                this.RaisePropertyChanged("caseCustomTimestampField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomTimestampField3Specified {
            get {
                return this.caseCustomTimestampField3FieldSpecified;
            }
            set {
                this.caseCustomTimestampField3FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomTimestampField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=36)]
        public System.DateTime caseCustomTimestampField4 {
            get {
                return this.caseCustomTimestampField4Field;
            }
            set {
                this.caseCustomTimestampField4Field = value;
                this.RaisePropertyChanged("caseCustomTimestampField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomTimestampField4Specified {
            get {
                return this.caseCustomTimestampField4FieldSpecified;
            }
            set {
                this.caseCustomTimestampField4FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomTimestampField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=37)]
        public System.DateTime caseCustomTimestampField5 {
            get {
                return this.caseCustomTimestampField5Field;
            }
            set {
                this.caseCustomTimestampField5Field = value;
                this.RaisePropertyChanged("caseCustomTimestampField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseCustomTimestampField5Specified {
            get {
                return this.caseCustomTimestampField5FieldSpecified;
            }
            set {
                this.caseCustomTimestampField5FieldSpecified = value;
                this.RaisePropertyChanged("caseCustomTimestampField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=38)]
        public string caseCustomVarCharField1 {
            get {
                return this.caseCustomVarCharField1Field;
            }
            set {
                this.caseCustomVarCharField1Field = value;
                this.RaisePropertyChanged("caseCustomVarCharField1");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=39)]
        public string caseCustomVarCharField2 {
            get {
                return this.caseCustomVarCharField2Field;
            }
            set {
                this.caseCustomVarCharField2Field = value;
                this.RaisePropertyChanged("caseCustomVarCharField2");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=40)]
        public string caseCustomVarCharField3 {
            get {
                return this.caseCustomVarCharField3Field;
            }
            set {
                this.caseCustomVarCharField3Field = value;
                this.RaisePropertyChanged("caseCustomVarCharField3");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=41)]
        public string caseCustomVarCharField4 {
            get {
                return this.caseCustomVarCharField4Field;
            }
            set {
                this.caseCustomVarCharField4Field = value;
                this.RaisePropertyChanged("caseCustomVarCharField4");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=42)]
        public string caseCustomVarCharField5 {
            get {
                return this.caseCustomVarCharField5Field;
            }
            set {
                this.caseCustomVarCharField5Field = value;
                this.RaisePropertyChanged("caseCustomVarCharField5");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=43)]
        public string caseDescription {
            get {
                return this.caseDescriptionField;
            }
            set {
                this.caseDescriptionField = value;
                this.RaisePropertyChanged("caseDescription");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=44)]
        public System.DateTime caseEndTimestamp {
            get {
                return this.caseEndTimestampField;
            }
            set {
                this.caseEndTimestampField = value;
                this.RaisePropertyChanged("caseEndTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseEndTimestampSpecified {
            get {
                return this.caseEndTimestampFieldSpecified;
            }
            set {
                this.caseEndTimestampFieldSpecified = value;
                this.RaisePropertyChanged("caseEndTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=45)]
        public long caseId {
            get {
                return this.caseIdField;
            }
            set {
                this.caseIdField = value;
                this.RaisePropertyChanged("caseId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseIdSpecified {
            get {
                return this.caseIdFieldSpecified;
            }
            set {
                this.caseIdFieldSpecified = value;
                this.RaisePropertyChanged("caseIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=46)]
        public string caseName {
            get {
                return this.caseNameField;
            }
            set {
                this.caseNameField = value;
                this.RaisePropertyChanged("caseName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=47)]
        public string casePriority {
            get {
                return this.casePriorityField;
            }
            set {
                this.casePriorityField = value;
                this.RaisePropertyChanged("casePriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=48)]
        public string caseProcessCategoryCode {
            get {
                return this.caseProcessCategoryCodeField;
            }
            set {
                this.caseProcessCategoryCodeField = value;
                this.RaisePropertyChanged("caseProcessCategoryCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=49)]
        public string caseProcessCategoryName {
            get {
                return this.caseProcessCategoryNameField;
            }
            set {
                this.caseProcessCategoryNameField = value;
                this.RaisePropertyChanged("caseProcessCategoryName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=50)]
        public string caseProcessCode {
            get {
                return this.caseProcessCodeField;
            }
            set {
                this.caseProcessCodeField = value;
                this.RaisePropertyChanged("caseProcessCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=51)]
        public string caseProcessName {
            get {
                return this.caseProcessNameField;
            }
            set {
                this.caseProcessNameField = value;
                this.RaisePropertyChanged("caseProcessName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=52)]
        public string caseShowDetailLink {
            get {
                return this.caseShowDetailLinkField;
            }
            set {
                this.caseShowDetailLinkField = value;
                this.RaisePropertyChanged("caseShowDetailLink");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=53)]
        public System.DateTime caseStartTimestamp {
            get {
                return this.caseStartTimestampField;
            }
            set {
                this.caseStartTimestampField = value;
                this.RaisePropertyChanged("caseStartTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool caseStartTimestampSpecified {
            get {
                return this.caseStartTimestampFieldSpecified;
            }
            set {
                this.caseStartTimestampFieldSpecified = value;
                this.RaisePropertyChanged("caseStartTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=54)]
        public string caseState {
            get {
                return this.caseStateField;
            }
            set {
                this.caseStateField = value;
                this.RaisePropertyChanged("caseState");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=55)]
        public string caseSubTypeCode {
            get {
                return this.caseSubTypeCodeField;
            }
            set {
                this.caseSubTypeCodeField = value;
                this.RaisePropertyChanged("caseSubTypeCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=56)]
        public string caseSubTypeName {
            get {
                return this.caseSubTypeNameField;
            }
            set {
                this.caseSubTypeNameField = value;
                this.RaisePropertyChanged("caseSubTypeName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=57)]
        public string caseTypeCode {
            get {
                return this.caseTypeCodeField;
            }
            set {
                this.caseTypeCodeField = value;
                this.RaisePropertyChanged("caseTypeCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=58)]
        public string caseTypeName {
            get {
                return this.caseTypeNameField;
            }
            set {
                this.caseTypeNameField = value;
                this.RaisePropertyChanged("caseTypeName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=59)]
        public float customDecimalField1 {
            get {
                return this.customDecimalField1Field;
            }
            set {
                this.customDecimalField1Field = value;
                this.RaisePropertyChanged("customDecimalField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customDecimalField1Specified {
            get {
                return this.customDecimalField1FieldSpecified;
            }
            set {
                this.customDecimalField1FieldSpecified = value;
                this.RaisePropertyChanged("customDecimalField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=60)]
        public float customDecimalField2 {
            get {
                return this.customDecimalField2Field;
            }
            set {
                this.customDecimalField2Field = value;
                this.RaisePropertyChanged("customDecimalField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customDecimalField2Specified {
            get {
                return this.customDecimalField2FieldSpecified;
            }
            set {
                this.customDecimalField2FieldSpecified = value;
                this.RaisePropertyChanged("customDecimalField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=61)]
        public float customDecimalField3 {
            get {
                return this.customDecimalField3Field;
            }
            set {
                this.customDecimalField3Field = value;
                this.RaisePropertyChanged("customDecimalField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customDecimalField3Specified {
            get {
                return this.customDecimalField3FieldSpecified;
            }
            set {
                this.customDecimalField3FieldSpecified = value;
                this.RaisePropertyChanged("customDecimalField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=62)]
        public float customDecimalField4 {
            get {
                return this.customDecimalField4Field;
            }
            set {
                this.customDecimalField4Field = value;
                this.RaisePropertyChanged("customDecimalField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customDecimalField4Specified {
            get {
                return this.customDecimalField4FieldSpecified;
            }
            set {
                this.customDecimalField4FieldSpecified = value;
                this.RaisePropertyChanged("customDecimalField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=63)]
        public float customDecimalField5 {
            get {
                return this.customDecimalField5Field;
            }
            set {
                this.customDecimalField5Field = value;
                this.RaisePropertyChanged("customDecimalField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customDecimalField5Specified {
            get {
                return this.customDecimalField5FieldSpecified;
            }
            set {
                this.customDecimalField5FieldSpecified = value;
                this.RaisePropertyChanged("customDecimalField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=64)]
        public System.DateTime customTimestampField1 {
            get {
                return this.customTimestampField1Field;
            }
            set {
                this.customTimestampField1Field = value;
                this.RaisePropertyChanged("customTimestampField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customTimestampField1Specified {
            get {
                return this.customTimestampField1FieldSpecified;
            }
            set {
                this.customTimestampField1FieldSpecified = value;
                this.RaisePropertyChanged("customTimestampField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=65)]
        public System.DateTime customTimestampField2 {
            get {
                return this.customTimestampField2Field;
            }
            set {
                this.customTimestampField2Field = value;
                this.RaisePropertyChanged("customTimestampField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customTimestampField2Specified {
            get {
                return this.customTimestampField2FieldSpecified;
            }
            set {
                this.customTimestampField2FieldSpecified = value;
                this.RaisePropertyChanged("customTimestampField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=66)]
        public System.DateTime customTimestampField3 {
            get {
                return this.customTimestampField3Field;
            }
            set {
                this.customTimestampField3Field = value;
                this.RaisePropertyChanged("customTimestampField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customTimestampField3Specified {
            get {
                return this.customTimestampField3FieldSpecified;
            }
            set {
                this.customTimestampField3FieldSpecified = value;
                this.RaisePropertyChanged("customTimestampField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=67)]
        public System.DateTime customTimestampField4 {
            get {
                return this.customTimestampField4Field;
            }
            set {
                this.customTimestampField4Field = value;
                this.RaisePropertyChanged("customTimestampField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customTimestampField4Specified {
            get {
                return this.customTimestampField4FieldSpecified;
            }
            set {
                this.customTimestampField4FieldSpecified = value;
                this.RaisePropertyChanged("customTimestampField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=68)]
        public System.DateTime customTimestampField5 {
            get {
                return this.customTimestampField5Field;
            }
            set {
                this.customTimestampField5Field = value;
                this.RaisePropertyChanged("customTimestampField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool customTimestampField5Specified {
            get {
                return this.customTimestampField5FieldSpecified;
            }
            set {
                this.customTimestampField5FieldSpecified = value;
                this.RaisePropertyChanged("customTimestampField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=69)]
        public string customVarCharField1 {
            get {
                return this.customVarCharField1Field;
            }
            set {
                this.customVarCharField1Field = value;
                this.RaisePropertyChanged("customVarCharField1");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=70)]
        public string customVarCharField2 {
            get {
                return this.customVarCharField2Field;
            }
            set {
                this.customVarCharField2Field = value;
                this.RaisePropertyChanged("customVarCharField2");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=71)]
        public string customVarCharField3 {
            get {
                return this.customVarCharField3Field;
            }
            set {
                this.customVarCharField3Field = value;
                this.RaisePropertyChanged("customVarCharField3");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=72)]
        public string customVarCharField4 {
            get {
                return this.customVarCharField4Field;
            }
            set {
                this.customVarCharField4Field = value;
                this.RaisePropertyChanged("customVarCharField4");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=73)]
        public string customVarCharField5 {
            get {
                return this.customVarCharField5Field;
            }
            set {
                this.customVarCharField5Field = value;
                this.RaisePropertyChanged("customVarCharField5");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=74)]
        public System.DateTime delayTimestamp {
            get {
                return this.delayTimestampField;
            }
            set {
                this.delayTimestampField = value;
                this.RaisePropertyChanged("delayTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool delayTimestampSpecified {
            get {
                return this.delayTimestampFieldSpecified;
            }
            set {
                this.delayTimestampFieldSpecified = value;
                this.RaisePropertyChanged("delayTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=75)]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
                this.RaisePropertyChanged("description");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=76)]
        public string displayDescriptionTemplate {
            get {
                return this.displayDescriptionTemplateField;
            }
            set {
                this.displayDescriptionTemplateField = value;
                this.RaisePropertyChanged("displayDescriptionTemplate");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=77)]
        public string displayNameTemplate {
            get {
                return this.displayNameTemplateField;
            }
            set {
                this.displayNameTemplateField = value;
                this.RaisePropertyChanged("displayNameTemplate");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=78)]
        public System.DateTime endTimestamp {
            get {
                return this.endTimestampField;
            }
            set {
                this.endTimestampField = value;
                this.RaisePropertyChanged("endTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool endTimestampSpecified {
            get {
                return this.endTimestampFieldSpecified;
            }
            set {
                this.endTimestampFieldSpecified = value;
                this.RaisePropertyChanged("endTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=79)]
        public string expireActivatorFullName {
            get {
                return this.expireActivatorFullNameField;
            }
            set {
                this.expireActivatorFullNameField = value;
                this.RaisePropertyChanged("expireActivatorFullName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=80)]
        public string expireActivatorName {
            get {
                return this.expireActivatorNameField;
            }
            set {
                this.expireActivatorNameField = value;
                this.RaisePropertyChanged("expireActivatorName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=81)]
        public string expirePriority {
            get {
                return this.expirePriorityField;
            }
            set {
                this.expirePriorityField = value;
                this.RaisePropertyChanged("expirePriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=82)]
        public string expireTaskStartElementPid {
            get {
                return this.expireTaskStartElementPidField;
            }
            set {
                this.expireTaskStartElementPidField = value;
                this.RaisePropertyChanged("expireTaskStartElementPid");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=83)]
        public System.DateTime expireTimestamp {
            get {
                return this.expireTimestampField;
            }
            set {
                this.expireTimestampField = value;
                this.RaisePropertyChanged("expireTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool expireTimestampSpecified {
            get {
                return this.expireTimestampFieldSpecified;
            }
            set {
                this.expireTimestampFieldSpecified = value;
                this.RaisePropertyChanged("expireTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=84)]
        public string fullRequestPath {
            get {
                return this.fullRequestPathField;
            }
            set {
                this.fullRequestPathField = value;
                this.RaisePropertyChanged("fullRequestPath");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=85)]
        public bool hasMoreActions {
            get {
                return this.hasMoreActionsField;
            }
            set {
                this.hasMoreActionsField = value;
                this.RaisePropertyChanged("hasMoreActions");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hasMoreActionsSpecified {
            get {
                return this.hasMoreActionsFieldSpecified;
            }
            set {
                this.hasMoreActionsFieldSpecified = value;
                this.RaisePropertyChanged("hasMoreActionsSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=86)]
        public long id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
                this.RaisePropertyChanged("id");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool idSpecified {
            get {
                return this.idFieldSpecified;
            }
            set {
                this.idFieldSpecified = value;
                this.RaisePropertyChanged("idSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=87)]
        public bool isExpired {
            get {
                return this.isExpiredField;
            }
            set {
                this.isExpiredField = value;
                this.RaisePropertyChanged("isExpired");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool isExpiredSpecified {
            get {
                return this.isExpiredFieldSpecified;
            }
            set {
                this.isExpiredFieldSpecified = value;
                this.RaisePropertyChanged("isExpiredSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ivyNotes", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=true, Order=88)]
        public ivyNote[] ivyNotes {
            get {
                return this.ivyNotesField;
            }
            set {
                this.ivyNotesField = value;
                this.RaisePropertyChanged("ivyNotes");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=89)]
        public string kindCode {
            get {
                return this.kindCodeField;
            }
            set {
                this.kindCodeField = value;
                this.RaisePropertyChanged("kindCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=90)]
        public string kindName {
            get {
                return this.kindNameField;
            }
            set {
                this.kindNameField = value;
                this.RaisePropertyChanged("kindName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=91)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged("name");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=92)]
        public string originalActivatorFullName {
            get {
                return this.originalActivatorFullNameField;
            }
            set {
                this.originalActivatorFullNameField = value;
                this.RaisePropertyChanged("originalActivatorFullName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=93)]
        public string originalActivatorName {
            get {
                return this.originalActivatorNameField;
            }
            set {
                this.originalActivatorNameField = value;
                this.RaisePropertyChanged("originalActivatorName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=94)]
        public string originalPriority {
            get {
                return this.originalPriorityField;
            }
            set {
                this.originalPriorityField = value;
                this.RaisePropertyChanged("originalPriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=95)]
        public string priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
                this.RaisePropertyChanged("priority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=96)]
        public System.DateTime startTimestamp {
            get {
                return this.startTimestampField;
            }
            set {
                this.startTimestampField = value;
                this.RaisePropertyChanged("startTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool startTimestampSpecified {
            get {
                return this.startTimestampFieldSpecified;
            }
            set {
                this.startTimestampFieldSpecified = value;
                this.RaisePropertyChanged("startTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=97)]
        public string state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
                this.RaisePropertyChanged("state");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=98)]
        public int technicalCaseBusinessCorrespondentId {
            get {
                return this.technicalCaseBusinessCorrespondentIdField;
            }
            set {
                this.technicalCaseBusinessCorrespondentIdField = value;
                this.RaisePropertyChanged("technicalCaseBusinessCorrespondentId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseBusinessCorrespondentIdSpecified {
            get {
                return this.technicalCaseBusinessCorrespondentIdFieldSpecified;
            }
            set {
                this.technicalCaseBusinessCorrespondentIdFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseBusinessCorrespondentIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=99)]
        public string technicalCaseBusinessCreatorUser {
            get {
                return this.technicalCaseBusinessCreatorUserField;
            }
            set {
                this.technicalCaseBusinessCreatorUserField = value;
                this.RaisePropertyChanged("technicalCaseBusinessCreatorUser");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=100)]
        public string technicalCaseBusinessMainContactDocumentDatabaseCode {
            get {
                return this.technicalCaseBusinessMainContactDocumentDatabaseCodeField;
            }
            set {
                this.technicalCaseBusinessMainContactDocumentDatabaseCodeField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactDocumentDatabaseCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=101)]
        public string technicalCaseBusinessMainContactFolderId {
            get {
                return this.technicalCaseBusinessMainContactFolderIdField;
            }
            set {
                this.technicalCaseBusinessMainContactFolderIdField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactFolderId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=102)]
        public int technicalCaseBusinessMainContactId {
            get {
                return this.technicalCaseBusinessMainContactIdField;
            }
            set {
                this.technicalCaseBusinessMainContactIdField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseBusinessMainContactIdSpecified {
            get {
                return this.technicalCaseBusinessMainContactIdFieldSpecified;
            }
            set {
                this.technicalCaseBusinessMainContactIdFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=103)]
        public string technicalCaseBusinessMainContactName {
            get {
                return this.technicalCaseBusinessMainContactNameField;
            }
            set {
                this.technicalCaseBusinessMainContactNameField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=104)]
        public string technicalCaseBusinessMainContactType {
            get {
                return this.technicalCaseBusinessMainContactTypeField;
            }
            set {
                this.technicalCaseBusinessMainContactTypeField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMainContactType");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=105)]
        public System.DateTime technicalCaseBusinessMilestoneTimestamp {
            get {
                return this.technicalCaseBusinessMilestoneTimestampField;
            }
            set {
                this.technicalCaseBusinessMilestoneTimestampField = value;
                this.RaisePropertyChanged("technicalCaseBusinessMilestoneTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseBusinessMilestoneTimestampSpecified {
            get {
                return this.technicalCaseBusinessMilestoneTimestampFieldSpecified;
            }
            set {
                this.technicalCaseBusinessMilestoneTimestampFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseBusinessMilestoneTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=106)]
        public string technicalCaseBusinessObjectCode {
            get {
                return this.technicalCaseBusinessObjectCodeField;
            }
            set {
                this.technicalCaseBusinessObjectCodeField = value;
                this.RaisePropertyChanged("technicalCaseBusinessObjectCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=107)]
        public string technicalCaseBusinessObjectDocumentDatabaseCode {
            get {
                return this.technicalCaseBusinessObjectDocumentDatabaseCodeField;
            }
            set {
                this.technicalCaseBusinessObjectDocumentDatabaseCodeField = value;
                this.RaisePropertyChanged("technicalCaseBusinessObjectDocumentDatabaseCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=108)]
        public string technicalCaseBusinessObjectFolderId {
            get {
                return this.technicalCaseBusinessObjectFolderIdField;
            }
            set {
                this.technicalCaseBusinessObjectFolderIdField = value;
                this.RaisePropertyChanged("technicalCaseBusinessObjectFolderId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=109)]
        public string technicalCaseBusinessObjectName {
            get {
                return this.technicalCaseBusinessObjectNameField;
            }
            set {
                this.technicalCaseBusinessObjectNameField = value;
                this.RaisePropertyChanged("technicalCaseBusinessObjectName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=110)]
        public string technicalCaseBusinessPriority {
            get {
                return this.technicalCaseBusinessPriorityField;
            }
            set {
                this.technicalCaseBusinessPriorityField = value;
                this.RaisePropertyChanged("technicalCaseBusinessPriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=111)]
        public System.DateTime technicalCaseBusinessStartTimestamp {
            get {
                return this.technicalCaseBusinessStartTimestampField;
            }
            set {
                this.technicalCaseBusinessStartTimestampField = value;
                this.RaisePropertyChanged("technicalCaseBusinessStartTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseBusinessStartTimestampSpecified {
            get {
                return this.technicalCaseBusinessStartTimestampFieldSpecified;
            }
            set {
                this.technicalCaseBusinessStartTimestampFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseBusinessStartTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=112)]
        public string technicalCaseCreatorUserName {
            get {
                return this.technicalCaseCreatorUserNameField;
            }
            set {
                this.technicalCaseCreatorUserNameField = value;
                this.RaisePropertyChanged("technicalCaseCreatorUserName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=113)]
        public float technicalCaseCustomDecimalField1 {
            get {
                return this.technicalCaseCustomDecimalField1Field;
            }
            set {
                this.technicalCaseCustomDecimalField1Field = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomDecimalField1Specified {
            get {
                return this.technicalCaseCustomDecimalField1FieldSpecified;
            }
            set {
                this.technicalCaseCustomDecimalField1FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=114)]
        public float technicalCaseCustomDecimalField2 {
            get {
                return this.technicalCaseCustomDecimalField2Field;
            }
            set {
                this.technicalCaseCustomDecimalField2Field = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomDecimalField2Specified {
            get {
                return this.technicalCaseCustomDecimalField2FieldSpecified;
            }
            set {
                this.technicalCaseCustomDecimalField2FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=115)]
        public float technicalCaseCustomDecimalField3 {
            get {
                return this.technicalCaseCustomDecimalField3Field;
            }
            set {
                this.technicalCaseCustomDecimalField3Field = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomDecimalField3Specified {
            get {
                return this.technicalCaseCustomDecimalField3FieldSpecified;
            }
            set {
                this.technicalCaseCustomDecimalField3FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=116)]
        public float technicalCaseCustomDecimalField4 {
            get {
                return this.technicalCaseCustomDecimalField4Field;
            }
            set {
                this.technicalCaseCustomDecimalField4Field = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomDecimalField4Specified {
            get {
                return this.technicalCaseCustomDecimalField4FieldSpecified;
            }
            set {
                this.technicalCaseCustomDecimalField4FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=117)]
        public float technicalCaseCustomDecimalField5 {
            get {
                return this.technicalCaseCustomDecimalField5Field;
            }
            set {
                this.technicalCaseCustomDecimalField5Field = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomDecimalField5Specified {
            get {
                return this.technicalCaseCustomDecimalField5FieldSpecified;
            }
            set {
                this.technicalCaseCustomDecimalField5FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomDecimalField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=118)]
        public System.DateTime technicalCaseCustomTimestampField1 {
            get {
                return this.technicalCaseCustomTimestampField1Field;
            }
            set {
                this.technicalCaseCustomTimestampField1Field = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField1");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomTimestampField1Specified {
            get {
                return this.technicalCaseCustomTimestampField1FieldSpecified;
            }
            set {
                this.technicalCaseCustomTimestampField1FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField1Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=119)]
        public System.DateTime technicalCaseCustomTimestampField2 {
            get {
                return this.technicalCaseCustomTimestampField2Field;
            }
            set {
                this.technicalCaseCustomTimestampField2Field = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField2");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomTimestampField2Specified {
            get {
                return this.technicalCaseCustomTimestampField2FieldSpecified;
            }
            set {
                this.technicalCaseCustomTimestampField2FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField2Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=120)]
        public System.DateTime technicalCaseCustomTimestampField3 {
            get {
                return this.technicalCaseCustomTimestampField3Field;
            }
            set {
                this.technicalCaseCustomTimestampField3Field = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField3");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomTimestampField3Specified {
            get {
                return this.technicalCaseCustomTimestampField3FieldSpecified;
            }
            set {
                this.technicalCaseCustomTimestampField3FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField3Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=121)]
        public System.DateTime technicalCaseCustomTimestampField4 {
            get {
                return this.technicalCaseCustomTimestampField4Field;
            }
            set {
                this.technicalCaseCustomTimestampField4Field = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField4");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomTimestampField4Specified {
            get {
                return this.technicalCaseCustomTimestampField4FieldSpecified;
            }
            set {
                this.technicalCaseCustomTimestampField4FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField4Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=122)]
        public System.DateTime technicalCaseCustomTimestampField5 {
            get {
                return this.technicalCaseCustomTimestampField5Field;
            }
            set {
                this.technicalCaseCustomTimestampField5Field = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField5");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseCustomTimestampField5Specified {
            get {
                return this.technicalCaseCustomTimestampField5FieldSpecified;
            }
            set {
                this.technicalCaseCustomTimestampField5FieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseCustomTimestampField5Specified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=123)]
        public string technicalCaseCustomVarCharField1 {
            get {
                return this.technicalCaseCustomVarCharField1Field;
            }
            set {
                this.technicalCaseCustomVarCharField1Field = value;
                this.RaisePropertyChanged("technicalCaseCustomVarCharField1");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=124)]
        public string technicalCaseCustomVarCharField2 {
            get {
                return this.technicalCaseCustomVarCharField2Field;
            }
            set {
                this.technicalCaseCustomVarCharField2Field = value;
                this.RaisePropertyChanged("technicalCaseCustomVarCharField2");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=125)]
        public string technicalCaseCustomVarCharField3 {
            get {
                return this.technicalCaseCustomVarCharField3Field;
            }
            set {
                this.technicalCaseCustomVarCharField3Field = value;
                this.RaisePropertyChanged("technicalCaseCustomVarCharField3");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=126)]
        public string technicalCaseCustomVarCharField4 {
            get {
                return this.technicalCaseCustomVarCharField4Field;
            }
            set {
                this.technicalCaseCustomVarCharField4Field = value;
                this.RaisePropertyChanged("technicalCaseCustomVarCharField4");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=127)]
        public string technicalCaseCustomVarCharField5 {
            get {
                return this.technicalCaseCustomVarCharField5Field;
            }
            set {
                this.technicalCaseCustomVarCharField5Field = value;
                this.RaisePropertyChanged("technicalCaseCustomVarCharField5");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=128)]
        public string technicalCaseDescription {
            get {
                return this.technicalCaseDescriptionField;
            }
            set {
                this.technicalCaseDescriptionField = value;
                this.RaisePropertyChanged("technicalCaseDescription");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=129)]
        public System.DateTime technicalCaseEndTimestamp {
            get {
                return this.technicalCaseEndTimestampField;
            }
            set {
                this.technicalCaseEndTimestampField = value;
                this.RaisePropertyChanged("technicalCaseEndTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseEndTimestampSpecified {
            get {
                return this.technicalCaseEndTimestampFieldSpecified;
            }
            set {
                this.technicalCaseEndTimestampFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseEndTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=130)]
        public long technicalCaseId {
            get {
                return this.technicalCaseIdField;
            }
            set {
                this.technicalCaseIdField = value;
                this.RaisePropertyChanged("technicalCaseId");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseIdSpecified {
            get {
                return this.technicalCaseIdFieldSpecified;
            }
            set {
                this.technicalCaseIdFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseIdSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=131)]
        public string technicalCaseName {
            get {
                return this.technicalCaseNameField;
            }
            set {
                this.technicalCaseNameField = value;
                this.RaisePropertyChanged("technicalCaseName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=132)]
        public string technicalCasePriority {
            get {
                return this.technicalCasePriorityField;
            }
            set {
                this.technicalCasePriorityField = value;
                this.RaisePropertyChanged("technicalCasePriority");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=133)]
        public string technicalCaseProcessCategoryCode {
            get {
                return this.technicalCaseProcessCategoryCodeField;
            }
            set {
                this.technicalCaseProcessCategoryCodeField = value;
                this.RaisePropertyChanged("technicalCaseProcessCategoryCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=134)]
        public string technicalCaseProcessCategoryName {
            get {
                return this.technicalCaseProcessCategoryNameField;
            }
            set {
                this.technicalCaseProcessCategoryNameField = value;
                this.RaisePropertyChanged("technicalCaseProcessCategoryName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=135)]
        public string technicalCaseProcessCode {
            get {
                return this.technicalCaseProcessCodeField;
            }
            set {
                this.technicalCaseProcessCodeField = value;
                this.RaisePropertyChanged("technicalCaseProcessCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=136)]
        public string technicalCaseProcessName {
            get {
                return this.technicalCaseProcessNameField;
            }
            set {
                this.technicalCaseProcessNameField = value;
                this.RaisePropertyChanged("technicalCaseProcessName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=137)]
        public System.DateTime technicalCaseStartTimestamp {
            get {
                return this.technicalCaseStartTimestampField;
            }
            set {
                this.technicalCaseStartTimestampField = value;
                this.RaisePropertyChanged("technicalCaseStartTimestamp");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool technicalCaseStartTimestampSpecified {
            get {
                return this.technicalCaseStartTimestampFieldSpecified;
            }
            set {
                this.technicalCaseStartTimestampFieldSpecified = value;
                this.RaisePropertyChanged("technicalCaseStartTimestampSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=138)]
        public string technicalCaseState {
            get {
                return this.technicalCaseStateField;
            }
            set {
                this.technicalCaseStateField = value;
                this.RaisePropertyChanged("technicalCaseState");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=139)]
        public string technicalCaseSubTypeCode {
            get {
                return this.technicalCaseSubTypeCodeField;
            }
            set {
                this.technicalCaseSubTypeCodeField = value;
                this.RaisePropertyChanged("technicalCaseSubTypeCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=140)]
        public string technicalCaseSubTypeName {
            get {
                return this.technicalCaseSubTypeNameField;
            }
            set {
                this.technicalCaseSubTypeNameField = value;
                this.RaisePropertyChanged("technicalCaseSubTypeName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=141)]
        public string technicalCaseTypeCode {
            get {
                return this.technicalCaseTypeCodeField;
            }
            set {
                this.technicalCaseTypeCodeField = value;
                this.RaisePropertyChanged("technicalCaseTypeCode");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=142)]
        public string technicalCaseTypeName {
            get {
                return this.technicalCaseTypeNameField;
            }
            set {
                this.technicalCaseTypeNameField = value;
                this.RaisePropertyChanged("technicalCaseTypeName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=143)]
        public string workerFullName {
            get {
                return this.workerFullNameField;
            }
            set {
                this.workerFullNameField = value;
                this.RaisePropertyChanged("workerFullName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=144)]
        public string workerUserName {
            get {
                return this.workerUserNameField;
            }
            set {
                this.workerUserNameField = value;
                this.RaisePropertyChanged("workerUserName");
            }
        }
    }
}
