namespace Nornenia.API
{
}
