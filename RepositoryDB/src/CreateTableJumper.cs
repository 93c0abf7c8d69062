#region 네임스페이스


#endregion 

namespace RepositoryDB
{
    /// <summary>
    /// Repository Window를 열때 RepositoryEditWindow.cs 에서 
    /// ICreateTable 인터페이스를 상속받지 않은 JumperForCreateTable 클래스 Instance를 생성한다.
    /// 
    /// 즉, Repository Window를 닫거나 끌때 RepositoryEditWindow.cs 의 내용
    /// 중 "repoCompData.cijtable.dataGrid.searchRepository_value.CreateTable = 
    ///         new JumperForCreateTable;" 를 삭제한다.
    /// 
    /// 하지만, JumperForCreateTable 클래스가 "clean..." 와 같이 csi 기반으로 구동할때는
    /// 프로그램 시작시 메모리에 로딩되지 않지만 csi 외부에서 RepositoryCommand 를 호출(PLSAR.EXE)할때는
    /// 최초 JumperForCreateTable 이 실행되어 ConfTableDesc 를 참조하므로 실제 Repository Table
    /// Create 를 repository Window 에서 실행할 경우에는 문제가 되지 않는다.
    /// 
    /// (결론)따라서 GUI 기반의 Repository Create/Restore/Merge 기능은
    /// JumperForCreateTable 에서 True 값을 반환, 혹은 Confg table 생성시 .Archive.Config.Client 
    /// 에서 배포해주는 ICreateTable 를 상속받은 클래스를 Return 해와서 이미 생성된 clsNorneniaServer
    /// 인스턴스를 ConfTableDesc 생성자로 넘겨준다. (CreateTableJumper 활용)
    /// -> GUI 기반 작업후에 RepositoryCommand Object 를 사용할때는 GUI repsoitory window 에서
    /// JumperForCreateTable 이 수정될 가능성이 있으므로 RepositoryDB.dll 에서 CreateTableJumper
    /// 클래스를 정의해서 삽입.
    /// </summary>
    public class CreateTableJumper : global::System.MarshalByRefObject, Nornenia.Archive.Config.Client.ICreateTable
    {
        /// <summary>
        /// Public parameterless constructor, so the hook can be created without arguments,
        /// including from another application domain. Because the class derives from
        /// MarshalByRefObject, callers in other domains reach it through a proxy, and the method
        /// runs in the domain that created it.
        /// </summary>
        public CreateTableJumper()
        { ; }

        #region ICreateTable 멤버

        /// <summary>
        /// ConfTableDesc formHandle 부분에서   ICreateTable 를 확인하지 않더라도 Confg Table을 Create 가능
        /// True를 Return 해준다
        /// </summary>
        public  bool CreateTable(short unitId, string tableName, string tableDesc, ref string tableSql, ref string  indexSql)
        {
            // Always approves, whatever unit, table or description is passed. tableSql and
            // indexSql are never touched, so the caller keeps the statements it passed in
            // unchanged.
            return true;
        }

        #endregion
    }
}
