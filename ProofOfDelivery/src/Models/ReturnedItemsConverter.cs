/*
 * Writes a collection of returned items to JSON as a flat array of their Barcode values, dropping
 * every other item field. It is write-only: CanRead is false, so Json.NET does not use it when
 * reading.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using com.valtatia.ProofOfDelivery.Models;

namespace com.valtatia.ProofOfDelivery.Models
{
    public class ReturnedItemsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(ObservableCollection<ReturnedItemItem>));
        }

        public override bool CanRead { get { return false; } }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            ObservableCollection<ReturnedItemItem> obc = value as ObservableCollection<ReturnedItemItem>;
            // For items with barcodes A and B the output is ["A","B"].
            if (obc != null)
            {
                writer.WriteStartArray();

                foreach (ReturnedItemItem item in obc)
                {
                    writer.WriteValue(item.Barcode);
                }

                writer.WriteEndArray();
            }
        }
    }
}
