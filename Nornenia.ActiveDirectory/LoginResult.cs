using System;

namespace Nornenia.ActiveDirectory
{
    /// <summary>
    /// Outcome of a directory login: <see cref="Value.Ok"/> with the login name that the directory
    /// reports, or <see cref="Value.Failed"/> without a name.
    /// </summary>
    [Serializable]
    public partial class LoginResult
    {
        public enum Value
        {
            Ok = 0,
            Failed = 1
        }

        public LoginResult(Value result)
            : this(result, null)
        {
        }

        public LoginResult(Value result, string name)
        {
            Result = result;
            Name = name;
        }

        public Value Result { get; private set; }

        /// <summary>The login name on success; null otherwise.</summary>
        public string Name { get; private set; }

        public bool Succeeded
        {
            get { return Result == Value.Ok; }
        }

        public override string ToString()
        {
            return Succeeded ? "Ok (" + Name + ")" : Result.ToString();
        }
    }
}
