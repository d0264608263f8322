/*
 * The signature for handlers that receive the SearchResultModel a user selected.
 */
namespace IxteZo.RestoreModel
{
    public delegate void ItemSelectedEventHandler(SearchResultModel obj);
}
