/*
 * Exposes a setting as a loader component under the fixed component ID "HierarchyModule", mapping
 * its internal ID and numeric ID to the base setting's Name and Id, and keeps a dependent-object
 * list that is created on first read.
 */
namespace HierarchyModule.Settings
{
  using Nornenia.API.Loader;
  using System;
  using System.Xml.Serialization;

  [Serializable()]
  public class LoaderSetting : Nornenia.Unify.Common.Setting, IComponent
  {
    /// <summary>
    /// The empty setters on these three attributes let XML serialization write them, while any
    /// value read back in is discarded.
    /// </summary>
    [XmlAttribute]
    public string ComponentID
    {
      get { return "HierarchyModule"; }
      set { }
    }
    [XmlAttribute]
    public string InternalID
    {
      get { return base.Name; }
      set { }
    }
    [XmlAttribute]
    public int ID
    {
      get { return base.Id; }
      set { }
    }

    private DependentObjectList dependentObjects;
    public DependentObjectList DependentObjects
    {
      get
      {
        if (this.dependentObjects == null)
        {
          this.dependentObjects = new DependentObjectList();
        }
        return dependentObjects;
      }
      set { dependentObjects = value; }
    }

    public bool RemoveDependency(IComponent component)
    {
      return DependentObjectList.RemoveDependency(DependentObjects, component, this);
    }

    public LoaderSetting()
    {
    }

    public LoaderSetting(int id) : base(id)
    {
    }
  }
}
