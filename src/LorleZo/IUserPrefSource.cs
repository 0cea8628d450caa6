namespace LorleZo
{
}
