namespace UserControls.Common
{
}
