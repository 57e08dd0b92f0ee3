namespace com.valtatia.ProofOfDelivery.ValueConverters
{
    /// <summary>
    /// Shows how many items a return holds; no collection counts as 0.
    /// </summary>
    public class ReturnedItemsItemCountConverter : CompletedDeliveryItemCountConverter
    {
    }
}
