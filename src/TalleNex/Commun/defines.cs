namespace TalleNex.Commun
{
}
