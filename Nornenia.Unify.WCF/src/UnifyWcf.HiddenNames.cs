namespace Nornenia.Unify.WCF
{
    // Obfuscated names that GetDocumentInternal and GetElementInternal pass to the log calls and to
    // CreateItemUri (entry/exit markers, method names, an error text). Their values are hidden; they stay
    // unset (null), so those log lines carry no text for them.
    public partial class UnifyWcf
    {
        private static readonly string AMRuRXbZIoYLEduM4Co5zDI1Ov7Pz1EbSSBYQre4IYLfpwl0TIW1yOmJ93uv0GFsf1uy6sAQvJ5;
        private static readonly string E7nPGlOfNlOZJfIpW68VwIuZHgcC5tXwopV1FfuoTcuKcvxlVmwGNxB8lW4PzIVoWsq8ooAX11j;
        private static readonly string JygeCPdA6coGMimL1UCkBAQDAZ4QO8QGMQ0esSvTj5D46jpDFeoqovf1mhqXtWsO53JjHTHsnRVG4PPtoKg4qQ8dAMJMlvRdFnMIS4mvMQePCMz2ZQ1osjauK9CC0X3dQxi8i0A;
        private static readonly string AqrVhf9zM9tK1ZlYdROCokCQtOUn;
        private static readonly string EabgUG8SaH7JM4c8SD0PwtaxqL4PR80VeT34y3G6BHewU32MxVlYHsOUd6voJTx8zDx;
        private static readonly string EK8Jg1vUpuWXbY2z8w0gBRUxhLhHafa8LZ8IMbZmO2jhGNbpyc1ZKuHsDj0WbaFz8EC;
    }
}
