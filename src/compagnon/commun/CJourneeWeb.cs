namespace compagnon.commun
{
}
