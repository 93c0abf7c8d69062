namespace inPoint.Fulltext.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class to ease use of command line arguments
    /// </summary>
    public class CmdArguments
    {
        /// <summary>
        /// cmdArgs and cmdUsed always have the same length, and cmdUsed[i] records whether
        /// cmdArgs[i] has been consumed by any lookup.
        /// </summary>
        private string[] cmdArgs;
        private bool[] cmdUsed;
        private bool hasFileName = false;

        /// <summary>
        /// Constructor using the arguments of the current process.
        /// </summary>
        public CmdArguments()
        {
            // Environment.GetCommandLineArgs puts the program name at index 0, so that slot is
            // marked used and never reported as unknown.
            this.cmdArgs = Environment.GetCommandLineArgs();
            this.cmdUsed = new bool[this.cmdArgs.Length];
            this.hasFileName = true;
            this.cmdUsed[0] = true;
        }

        /// <summary>
        /// Constructor using a string Ienumerable for the arguments
        /// </summary>
        /// <param name="args"></param>
        public CmdArguments(IEnumerable<string> args, bool includesFileName)
        {
            // The sequence is copied once so that later lookups and the used flags share one fixed
            // order.
            this.cmdArgs = args.ToArray();
            this.cmdUsed = new bool[this.cmdArgs.Length];
            this.hasFileName = includesFileName;
            // With includesFileName set, an empty args sequence makes this index out of range.
            if (includesFileName)
                this.cmdUsed[0] = true;
        }

        /// <summary>
        /// Gets the command line arguments as array.
        /// </summary>
        public string[] Arguments { get { return this.cmdArgs; } }

        /// <summary>
        /// Marks an argument as used.
        /// </summary>
        /// <param name="idx"></param>
        public void MarkUsed(int idx)
        {
            this.cmdUsed[idx] = true;
        }

        /// <summary>
        /// Checks if the argument given by the index has already been marked as used.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public bool IsUsed(int idx)
        {
            return cmdUsed[idx];
        }

        /// <summary>
        /// Checks whether it contains an argument with the supplied name and marks it as used.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool HasArgument(string name)
        {
            // Matching ignores case with the invariant culture, while the name/value lookups below
            // use the current culture, so unusual casing can match here but not there.
            int idx = Array.FindIndex(this.cmdArgs, x => string.Equals(x, name, StringComparison.InvariantCultureIgnoreCase));
            if (idx >= 0)
                this.cmdUsed[idx] = true;
            return idx >= 0;
        }

        /// <summary>
        /// Returns the first argument, useful for cases where a method requires exactly one parameter with no name.
        /// </summary>
        /// <returns></returns>
        public string FirstArgument()
        {
            // Skips the program name when present, so the first real argument is at index 1 in
            // that case and at index 0 otherwise.
            var start = this.hasFileName ? 1 : 0;
            if (this.cmdArgs.Length > start)
            {
                this.cmdUsed[start] = true;
                return this.cmdArgs[start];
            }
            // Returns null rather than throwing when no positional argument exists.
            return null;
        }

        /// <summary>
        /// Returns the index of the argument with the supplied name. If it is not found, -1 will be returned as index.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int IndexOf(string name)
        {
            // Only the first match is returned, so a name given twice leaves its second occurrence
            // unused.
            for (int i = 0; i < this.cmdArgs.Length; i++)
            {
                if (string.Equals(this.cmdArgs[i], name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cmdUsed[i] = true;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a list of unused arguments
        /// </summary>
        /// <returns></returns>
        public List<string> GetUnusedList()
        {
            var resultList = new List<string>();
            // Index 0 already counts as used when it holds the program name, so it is never listed
            // here.
            for (int i = 0; i < this.cmdUsed.Length; i++)
            {
                // ignore the first one (!) as its the name of the called application!
                if (!this.cmdUsed[i])
                    resultList.Add(this.cmdArgs[i]);
            }
            return resultList;
        }

        /// <summary>
        /// Returns a comma-separated string of unused arguments
        /// </summary>
        /// <returns></returns>
        public string GetUnused()
        {
            // Joins with a comma and no space, so "a b" yields "a,b"; an empty result means
            // nothing is unused.
            var resultList = new List<string>();
            for (int i = 0; i < this.cmdUsed.Length; i++)
            {
                // ignore the first one (!) as its the name of the called application!
                if (!this.cmdUsed[i])
                    resultList.Add(this.cmdArgs[i]);
            }
            return string.Join(",", resultList);
        }

        /// <summary>
        /// Checks if unsued arguments are availabe
        /// </summary>
        public bool HasUnused { get { return this.cmdUsed.Contains(false); } }

        /// <summary>
        /// Gets an argument which exactly needs to be provided, or an exception occurs.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetArgumentMustStr(string name)
        {
            // The loop stops one short of the end because a name must be followed by its value; a
            // name given as the last argument counts as not supplied.
            for (int i = 0; i < this.cmdArgs.Length - 1; i++)
            {
                if (string.Equals(this.cmdArgs[i], name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cmdUsed[i] = true;
                    // Both the name and the value after it are marked used, so neither shows up as
                    // unknown later.
                    cmdUsed[i + 1] = true;
                    return this.cmdArgs[i + 1];
                }
            }
            throw new ArgumentException(string.Format("The argument {0} was not supplied!", name));
        }

        public int GetArgumentMustInt(string name)
        {
            var str = GetArgumentMustStr(name);
            return ConvertNumber(name, str);
        }

        public int ConvertNumber(string key, string value)
        {
            int number;
            // TryParse uses the current culture and accepts only values within Int32 range; an
            // overflowing value is reported as not a number.
            if (Int32.TryParse(value, out number))
                return number;
            else
                throw new ArgumentException(string.Format("The parameter {0} must be a number (found: {1}).", key, value));
        }

        /// <summary>
        /// Gets an argument with a default value, if the argument was not supplied.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetArgumentStr(string name, string defaultValue)
        {
            for (int i = 0; i < this.cmdArgs.Length - 1; i++)
            {
                if (string.Equals(this.cmdArgs[i], name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cmdUsed[i] = true;
                    cmdUsed[i + 1] = true;
                    return this.cmdArgs[i + 1];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets an argument with a default value provided on method call (if the specific argument was not supplied).
        /// Attempts to convert the string using the provided conversion function (which could for example use TypeConverter.GetConverter) or custom conversion.
        /// </summary>
        public T GetArgumentConverted<T>(string name, T defaultValue, Func<string, T> convert)
        {
            // A value that is present but fails conversion raises ArgumentException, while an
            // absent name quietly returns the default.
            for (int i = 0; i < this.cmdArgs.Length - 1; i++)
            {
                if (string.Equals(this.cmdArgs[i], name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cmdUsed[i] = true;
                    cmdUsed[i + 1] = true;
                    try
                    {
                        return convert(this.cmdArgs[i + 1]);
                    }
                    catch (Exception ex)
                    {
                        // The message keeps only ex.Message, so the original exception type and
                        // stack trace are lost.
                        throw new ArgumentException($"The parameter {name} with value '{this.cmdArgs[i + 1]}' was found, but could not be converted (Conversion to {typeof(T).Name} failed with {ex.Message})");
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets an argument with a specific index in the array.
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public string GetArgument(int idx)
        {
            // No bounds check is made; an index outside the arguments throws from the array
            // access.
            cmdUsed[idx] = true;
            return this.cmdArgs[idx];
        }

        /// <summary>
        /// Gets an argument with a default value, if the argument was not supplied.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetArgumentInt(string name, int defaultValue)
        {
            // A supplied value that is not a number throws from ConvertNumber and does not fall
            // back to defaultValue.
            for (int i = 0; i < this.cmdArgs.Length - 1; i++)
            {
                if (string.Equals(this.cmdArgs[i], name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cmdUsed[i] = true;
                    cmdUsed[i + 1] = true;
                    return ConvertNumber(name, this.cmdArgs[i + 1]);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Checks whether the argument is supplied and passes it to the setter. Using default if the argument was not supplied, if forUpdate is set the setter is only called, when the
        /// argument was supplied.
        /// </summary>
        public string SetValueStr(string name, Action<string> setter, string defaultValue, bool forUpdate)
        {
            string value = null;
            if (forUpdate)
            {
                // HasArgument marks the name as used even when no value follows it.
                if(this.HasArgument(name))
                {
                    // If the name is the last argument, the default is returned and passed to the
                    // setter in place of a supplied value.
                    value = this.GetArgumentStr(name, defaultValue);
                    setter(value);
                }
            }
            else
            {
                value = this.GetArgumentStr(name, defaultValue);
                setter(value);
            }
            return value;
        }

        /// <summary>
        /// Checks whether the argument is supplied and passes it to the setter. Throws an error if the argument was not supplied, if forUpdate is set the setter is only
        /// called, when the argument was supplied.
        /// </summary>
        public string SetValueStr(string name, Action<string> setter, bool forUpdate)
        {
            // When forUpdate is set and the name is absent, the setter is skipped and null is
            // returned.
            string value = null;
            if (forUpdate)
            {
                if (this.HasArgument(name))
                {
                    value = this.GetArgumentMustStr(name);
                    setter(value);
                }
            }
            else
            {
                value = this.GetArgumentMustStr(name);
                setter(value);
            }
            return value;
        }


        /// <summary>
        /// Checks whether the argument is supplied and passes it to the setter. Using default if the argument was not supplied, if forUpdate is set the setter is only called, when the
        /// argument was supplied.
        /// </summary>
        public int SetValueInt(string name, Action<int> setter, int defaultValue, bool forUpdate)
        {
            // When forUpdate is set and the name is absent, 0 is returned and not defaultValue.
            var value = 0;
            if (forUpdate)
            {
                if (this.HasArgument(name))
                {
                    value = this.GetArgumentInt(name, defaultValue);
                    setter(value);
                }
            }
            else
            {
                value = this.GetArgumentInt(name, defaultValue);
                setter(value);
            }
            return value;
        }

        /// <summary>
        /// Checks whether the argument is supplied and passes it to the setter. Throws an error if the argument was not supplied, if forUpdate is set the setter is only
        /// called, when the argument was supplied.
        /// </summary>
        public int SetValueInt(string name, Action<int> setter, bool forUpdate)
        {
            var value = 0;
            if (forUpdate)
            {
                if (this.HasArgument(name))
                {
                    value = this.GetArgumentMustInt(name);
                    setter(value);
                }
            }
            else
            {
                value = this.GetArgumentMustInt(name);
                setter(value);
            }
            return value;
        }

        /// <summary>
        /// Prints help if the arguments contain unknown arguments (if the caller has already used "/?" as check to print the help already, this will be illegal as unknown!)
        /// </summary>
        /// <param name="helpPrinter"></param>
        /// <returns></returns>
        public bool PrintHelpIfUnused(Action helpPrinter)
        {
            // Should run only after every expected argument has been read, since anything not yet
            // marked counts as unknown.
            var unusedStr = this.GetUnused();
            if(!string.IsNullOrEmpty(unusedStr))
            {
                Console.Error.WriteLine(string.Format("Unknown arguments: {0}", unusedStr));
                if(helpPrinter != null)
                    helpPrinter();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Print help if the arguments contain "/?" or an unknown argument.
        /// </summary>
        /// <param name="helpPrinter"></param>
        /// <returns></returns>
        public bool PrintHelpIfNeeded(Action helpPrinter)
        {
            // HasArgument marks "?" or "/?" as used, so a later unused check does not report it as
            // unknown.
            if(HasArgument("?") || HasArgument("/?"))
            {
                if (helpPrinter != null)
                    helpPrinter();
                return true;
            }
            return this.PrintHelpIfUnused(helpPrinter);
        }

        /// <summary>
        /// Print help if the arguments contain "?" or "/?".
        /// </summary>
        /// <param name="helpPrinter"></param>
        /// <returns></returns>
        public bool PrintHelp(Action helpPrinter)
        {
            if (HasArgument("?") || HasArgument("/?"))
            {
                if (helpPrinter != null)
                    helpPrinter();
                return true;
            }
            return false;
        }

        public string ExecuteableName
        {
            get
            {
                // Without an embedded program name this falls back to the name of the current
                // process.
                if (this.hasFileName)
                    return System.IO.Path.GetFileName(this.Arguments[0]);
                else
                    return System.IO.Path.GetFileName(System.Environment.GetCommandLineArgs()[0]);
            }
        }
    }
}
