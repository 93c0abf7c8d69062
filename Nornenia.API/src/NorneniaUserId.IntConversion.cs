namespace Nornenia.API
{
    public partial struct NorneniaUserId
    {
        /// <summary>
        /// The numeric user id, as callers write <c>(int)user.Id</c>.
        /// </summary>
        public static explicit operator int(NorneniaUserId userId)
        {
            return userId.Value;
        }
    }
}
