using System;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Marks a <see cref="SettingsName"/> member with how a change of that setting is handled:
    /// with <see cref="TriggerFulltext"/> a saved or deleted value queues a fulltext request for the
    /// item, site or element format the setting belongs to (UnifyWcf.UpdateFulltextIndex).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public partial class SettingInfoAttribute : Attribute
    {
        public SettingInfoAttribute()
        {
        }

        public SettingInfoAttribute(bool triggerFulltext)
        {
            TriggerFulltext = triggerFulltext;
        }

        /// <summary>True when a change of the setting must re-index the items it applies to.</summary>
        public bool TriggerFulltext { get; set; }
    }
}
