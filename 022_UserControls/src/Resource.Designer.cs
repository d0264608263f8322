namespace UserControls
{
}
