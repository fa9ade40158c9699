/*
 * Holds one subscription's service, topic and item strings with its advise callback, and gives
 * each instance a key built at construction. The three strings live in a private nested holder
 * that the public properties read and write.
 */
namespace Broadcast.AddIn.Integration
{
    using AESpcNET;

    internal sealed class SubscriberSlim
    {
        /// <summary>
        /// Set only by the constructor, so later changes to Service, Topic or Item leave it
        /// unchanged.
        /// </summary>
        public string Key { get; private set; }

        public string Service
        {
            get
            {
                return this.data.Ⴓ;
            }

            set
            {
                this.data.Ⴓ = value;
            }
        }

        public string Topic
        {
            get
            {
                return this.data.Ⴈ;
            }

            set
            {
                this.data.Ⴈ = value;
            }
        }

        public string Item
        {
            get
            {
                return this.data.Ⴅ;
            }

            set
            {
                this.data.Ⴅ = value;
            }
        }

        public AdviseCallback AdviseCallback { get; set; }

        private readonly Holder data = new Holder();

        private sealed class Holder
        {
            public string Ⴓ, Ⴈ, Ⴅ;
        }

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used.
        /// </summary>
        static SubscriberSlim()
        {
            Broadcast.AddIn.Converter.DDEMacroConverter.Ⴗ();
        }

        public SubscriberSlim(string service, string topic, string item, AdviseCallback adviseCallback)
        {
            // Joins the parts with no separator, so service "svc", topic "t", item "i" and hash
            // code 42 give "svcti42". A null string adds nothing.
            this.Key = string.Concat(
                new object[]
                    {
                        service, 
                        topic, 
                        item, 
                        this.GetHashCode()
                    });
            this.Service = service;
            this.Topic = topic;
            this.Item = item;
            this.AdviseCallback = adviseCallback;
        }
    }
}
