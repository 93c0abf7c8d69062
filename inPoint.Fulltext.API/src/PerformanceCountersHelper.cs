/*
 * Lets a class describe its Windows performance counters with attributes. The class carries the
 * category's name, help text and type, and each counter field or property carries the counter's
 * name, help text and counter type. The installer reads these attributes through reflection. It
 * deletes any category of the same name and then creates it again with every counter it found.
 * After that, CreateForWrite on a member's attribute opens a writable counter in that category.
 * CreateIfExisting opens a category only when it is already installed and never creates one.
 */
namespace inPoint
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Attribute to decorate the performance counters
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class inPointPerfCountDescAttribute : Attribute
    {
        /// <summary>
        /// Unless another type is given, a counter is a 32-bit item count.
        /// </summary>
        public inPointPerfCountDescAttribute(string name, string help, PerformanceCounterType counterType = PerformanceCounterType.NumberOfItems32)
        {
            this.Name = name;
            this.Help = help;
            this.CounterType = counterType;
        }

        public string Name { get; set; }

        public string Help { get; set; }

        public PerformanceCounterType CounterType { get; private set; }

        public static inPointPerfCountDescAttribute GetData(ICustomAttributeProvider attributeProvider)
        {
            // The inherit argument is false, so attributes declared only on a base type or an
            // overridden member are not found. If the attribute is missing, the result is null.
            return attributeProvider.GetCustomAttributes(typeof(inPointPerfCountDescAttribute), false).FirstOrDefault() as inPointPerfCountDescAttribute;
        }

        public CounterCreationData CreationData
        {
            get
            {
                // A new CounterCreationData is built on each read, from the current Name, Help and
                // CounterType.
                return new CounterCreationData(this.Name, this.Help, this.CounterType);
            }
        }

        public PerformanceCounter CreateForWrite(string categoryName, string instance = null)
        {
            // A null or empty instance opens the counter without an instance name; otherwise the
            // named instance is opened. Passing false opens the counter for writing, not
            // read-only.
            if (string.IsNullOrEmpty(instance))
                return new PerformanceCounter(categoryName, this.Name, false);
            else
                return new PerformanceCounter(categoryName, this.Name, instance, false);
        }
    }

    /// <summary>
    /// Attribute to decorate the performance counter category
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class inPointPerfCountCategoryDescAttribute : Attribute
    {
        /// <summary>
        /// Unless another type is given, the category is multi-instance.
        /// </summary>
        public inPointPerfCountCategoryDescAttribute(string name, string help, PerformanceCounterCategoryType categoryType = PerformanceCounterCategoryType.MultiInstance)
        {
            this.Name = name;
            this.Help = help;
            this.CategoryType = categoryType;
        }

        public string Name { get; set; }

        public string Help { get; set; }

        public PerformanceCounterCategoryType CategoryType { get; set; }

        public static inPointPerfCountCategoryDescAttribute GetData(ICustomAttributeProvider attributeProvider)
        {
            return attributeProvider.GetCustomAttributes(typeof(inPointPerfCountCategoryDescAttribute), false).FirstOrDefault() as inPointPerfCountCategoryDescAttribute;
        }
    }

    /// <summary>
    /// Utility class to install performance counters
    /// </summary>
    public class inPointPerfCountInstaller
    {
        /// <summary>
        /// Installs the type using reflection based on the attributes being added
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public static PerformanceCounterCategory Install<T>()
        {
            Type type = typeof(T);
            // The category attribute must be on T itself. Without it, Install throws before
            // anything is deleted or created.
            inPointPerfCountCategoryDescAttribute cat = inPointPerfCountCategoryDescAttribute.GetData(type);
            if (cat == null)
                throw new ArgumentException("The type of '" + type.FullName + "' does not have the required attributes!");
            return Install(type, cat.Name, cat.Help, cat.CategoryType);
        }

        /// <summary>
        /// Uninstalls a category if it exists
        /// </summary>
        /// <param name="categoryName"></param>
        public static void Uninstall(string categoryName)
        {
            if (PerformanceCounterCategory.Exists(categoryName))
                PerformanceCounterCategory.Delete(categoryName);
        }

        /// <summary>
        /// Creates the category only if the category already has been installed.
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public static PerformanceCounterCategory CreateIfExisting(string categoryName)
        {
            // Returns null when the category is not installed, rather than creating it.
            if (PerformanceCounterCategory.Exists(categoryName))
                return new PerformanceCounterCategory(categoryName);
            return null;
        }

        /// <summary>
        /// Installs a type passed as parameter with the given settings
        /// </summary>
        /// <param name="type"></param>
        /// <param name="categoryName"></param>
        /// <param name="categoryHelp"></param>
        /// <param name="categoryType"></param>
        /// <returns></returns>
        public static PerformanceCounterCategory Install(Type type, string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType = PerformanceCounterCategoryType.MultiInstance)
        {
            // PerformanceCounterCategory.Create fails if the category already exists, so the old
            // category is deleted first. This also drops counters that the type no longer
            // declares.
            if (PerformanceCounterCategory.Exists(categoryName))
                PerformanceCounterCategory.Delete(categoryName);

            List<CounterCreationData> ccds = new List<CounterCreationData>();

            // Collects public and non-public instance fields, then instance properties. Static
            // members are not included, and members without the attribute are skipped.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                inPointPerfCountDescAttribute vcd = inPointPerfCountDescAttribute.GetData(field);
                if (vcd != null)
                {
                    ccds.Add(vcd.CreationData);
                }
            }

            foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                inPointPerfCountDescAttribute vcd = inPointPerfCountDescAttribute.GetData(prop);
                if (vcd != null)
                {
                    ccds.Add(vcd.CreationData);
                }
            }

            return PerformanceCounterCategory.Create(categoryName, categoryHelp, categoryType, new CounterCreationDataCollection(ccds.ToArray()));
        }
    }
}
