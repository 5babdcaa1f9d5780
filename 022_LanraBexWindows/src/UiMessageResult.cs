namespace LanraBex.Windows
{
}
