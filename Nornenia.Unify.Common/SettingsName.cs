namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Names of the settings stored in IP_SETTINGS (column NAME holds the member's name): the
    /// document visibility of the publish mode, and the fulltext server's user and password.
    /// </summary>
    public enum SettingsName
    {
        PublishModeDocumentVisible,
        FullTextUser,
        FullTextPassword,
        // Settings the version clean-up job (VersionCleanUpJob) reads: the kind of versions kept
        // (CleanupKeepVersionType) and how many, and the fulltext index it searches.
        CleanupKeepVersions,
        CleanupKeepVersionsFolder,
        SearchIndexPath,
        SearchLuceneVersion,
        FullTextIndexSendCredsAs,
        SearchIndexMapping,
        // Read by UnifyWcf: workflow (Axonivy) endpoints and report menu,
        // the default search folder of the WCF search, WebDAV root, and the configured search scopes.
        AxonivyEnterpriseWorkflowEngineUrl,
        Axonivy_B2B_Engine_SOAP_Endpoint,
        InvolvedIvyApplications,
        IvyWorkflowReport_Host,
        ReportMenu_Display,
        WCF_SearchDefaultFolder,
        WCF_SearchInSubFolders,
        WdavUseNetworkShareAsRoot,
        installation_search_scopes,
        installation_search_scopes_document_archive,
        user_installation_search_scopes,
        user_installation_search_scopes_document_archive,
        // Read by SearchManager.
        CategoriesFulltext,
        ConstFacetMax,
        CONTEXTOR_MAXIMUM_DISPLAYED_VALUES,
        // Read by UnifyWcf: fulltext searcher and index settings,
        // Axonivy task list.
        FullTextEnabled,
        FullTextHost,
        FullTextIndexName,
        FullTextIndexMapping,
        FullTextNumberOfShards,
        FullTextNumberOfReplicas,
        FullTextBatchSize,
        FullTextTimeout,
        TenantSchema,
        AXNEnabledApplications,
        AXNUrlBase,
        AXNUrlBaseV70
    }
}
