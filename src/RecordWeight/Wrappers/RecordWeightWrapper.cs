/*
 * Builds the message sent to the queue as a string-keyed dictionary. The fluent `With` methods
 * store fixed keys such as "topic_name" and "weight", and the matching `Get` methods read them
 * back. Callers create it through `newInstance`, chain the `With` calls and hand it to the sender,
 * which reads the values through `ISenderWrapper`.
 */
using KafkaQueue.Implementations;
using System.Collections.Generic;

namespace RecordWeight.Wrappers {
    public class RecordWeightWrapper : ISenderWrapper
   {
       /// <summary>
       /// Each key is stored once per instance, and values are kept as object so numbers and text
       /// share one map.
       /// </summary>
       private Dictionary<string, object> attributes;

       /// <summary>
       /// The constructor is private, so `newInstance` is the only way to get a wrapper.
       /// </summary>
       private RecordWeightWrapper() {
         attributes = new Dictionary<string, object>();  
       }

       public static RecordWeightWrapper newInstance()   
       {
           return new RecordWeightWrapper();
       }

       public RecordWeightWrapper WithDisplayWeight(string displayWeight) {
            this.AddValue("display_weight", displayWeight);

            return this;
       }

       public RecordWeightWrapper WithWeight(double weight) {
            this.AddValue("weight", weight);

            return this;
       }

       public void AddValue(string key, object value)  
       {
         // `Dictionary.Add` throws `ArgumentException` on a duplicate key, so calling the same
         // `With` method twice on one instance fails.
         attributes.Add(key, value);
       }

       public object GetValue(string key)  
       {
           // A missing key gives null instead of throwing. The string getters cast with
           // `(string)`, so null passes through, but a non-string stored under that key through
           // `AddValue` throws `InvalidCastException`.
           if (!attributes.ContainsKey(key))
               return null;

           return attributes[key];
       }

       public RecordWeightWrapper WithTopicName(string topicName) {
         this.AddValue("topic_name", topicName);

         return this;
       }

       public string GetTopicName() {
         return (string) GetValue("topic_name");
       }

       public RecordWeightWrapper WithDocumentType(string documentType) {
         this.AddValue("document_type", documentType);

         return this;
       }

       public string GetDocumentType() {
         return (string) GetValue("document_type");
       }

       public RecordWeightWrapper WithDocumentKey(string documentKey) {
         this.AddValue("document_key", documentKey);

         return this;
       }

       public string GetDocumentKey() {
         return (string) GetValue("document_key");
       }

       public RecordWeightWrapper WithDocumentName(string documentName) {
         this.AddValue("document_name", documentName);

         return this;
       }

       public string GetDocumentName() {
         return (string) GetValue("document_name");
       }

       public RecordWeightWrapper WithDocumentUuid(string documentUuid) {
         this.AddValue("document_uuid", documentUuid);

         return this;
       }

       public string GetDocumentUuid() {
         return (string) GetValue("document_uuid");
       }

       public Dictionary<string, object> GetValues() {
           // Returns the live dictionary, so changes a caller makes show up in this wrapper.
           return attributes;
       }
   }
}
