using System.Data;

namespace HierarchyCommon
{
    using System;
    using System.Xml.Serialization;
    using Nornenia.DB;

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("RepositoryFieldID={RepositoryFieldID} ColumnName={ColumnName}")]
    public abstract partial class AbstractRepositoryField
    {
        public AbstractRepositoryField()
        {
        }

        #region datafields
        /// <summary>
        /// ID поля
        /// </summary>
        [XmlAttribute]
        public int RepositoryFieldID { get; set; }

        /// <summary>
        /// ID хранилища
        /// </summary>
        [XmlAttribute]
        public int RepositoryID { get; set; }

        /// <summary>
        /// Имя столбца атрибутов
        /// </summary>
        [XmlAttribute]
        public string ColumnName { get; set; }

        /// <summary>
        /// Тип атрибутов
        /// </summary>
        [XmlAttribute]
        public DBAccess.FieldType DataType { get; set; }

        /// <summary>
        /// DbType drives IsStringDbType; DataType is a separate field, so the two must be kept
        /// consistent by whoever sets them.
        /// </summary>
        [XmlAttribute]
        public DbType DbType { get; set; }

        /// <summary>
        /// Длина столбца атрибутов
        /// </summary>
        [XmlAttribute]
        public int DataLength { get; set; }

        [XmlAttribute]
        public int DataPrecision { get; set; }

        /// <summary>
        /// Scale has no XmlAttribute, so XmlSerializer writes it as a child element, and it is
        /// omitted when null.
        /// </summary>
        public int? Scale { get; set; }


        [XmlAttribute]
        public bool Nullable { get; set; }

        /// <summary>
        /// ACL ИД
        /// </summary>
        [XmlIgnore]
        public int AclID { get; set; }

        /// <summary>
        /// ИД Уровня доступа
        /// </summary>
        [XmlIgnore]
        public int ClassifLevelID { get; set; }

        /// <summary>
        /// Имя Ссылки
        /// </summary>
        [XmlIgnore]
        public string WebLinkName { get; set; }

        /// <summary>
        /// ИД компонента
        /// </summary>
        [XmlAttribute]
        public string ComponentID { get; set; }

        /// <summary>
        /// Признак, - что мета-данные - первичный ключ
        /// </summary>
        [XmlAttribute]
        public bool IsPrimaryKey { get; set; }

        /// <summary>
        /// Признак, - что мета-данные - индексировавыются
        /// </summary>
        [XmlIgnore]
        public bool Indexed { get; set; }

        /// <summary>
        /// Признак является ли типом данных, соответствующий строковому типу.
        /// </summary>
        [XmlIgnore]
        public bool IsStringDbType
        {
            get
            {
                // Only the four ANSI and Unicode string types, fixed or variable, count as
                // strings; Xml and other text-like DbType values return false.
                return DbType == DbType.AnsiString || DbType == DbType.AnsiStringFixedLength || DbType == DbType.String || DbType == DbType.StringFixedLength;
            }
        }

        /// <summary>
        /// Признак, - что мета-данные - токенизируются
        /// </summary>
        [XmlAttribute]
        public bool Tokenize { get; set; }

        /// <summary>
        /// Признак, нужно ли исключать мета-данное из индекса.
        /// </summary>
        [XmlAttribute]
        public bool ExcludeFromFT { get; set; }
        #endregion
    }
}
