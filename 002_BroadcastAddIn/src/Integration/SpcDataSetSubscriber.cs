/*
 * Connects one Excel observer to a data set delivered through SpCli. Subscribe stores the observer
 * and registers this object with SpCli, and Connect requests the entity's data and forwards each
 * result to the observer through Notify. Because Notify drops values while no observer is stored,
 * Subscribe must run before any value can reach Excel. Dispose unregisters this object from SpCli.
 */
using System;
using AESpcNET;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Entities;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration
{
    public class SpcDataSetSubscriber : ObservableSubscriber
    {
        #region Properties
        public DataSetEntity Entity { get; set; }
        #endregion
        /// <summary>
        /// Set only by Subscribe; until then Notify discards every value.
        /// </summary>
        private IExcelObserver excelObserver;

        /// <summary>
        /// SpcSubscriber constructor
        /// </summary>
        /// <param name="entity"></param>
        public SpcDataSetSubscriber(DataSetEntity entity) 
        { 
            Entity = entity; 
            Key = entity.ObserverKey;
        }

        /// <summary>
        /// Subscriber observer
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public override IDisposable Subscribe(IExcelObserver observer)
        {
            excelObserver = observer;
            try
            {
                // A failed registration is only logged, and the subscriber is still returned as
                // the disposable.
                SpCli.Subscribe(this);
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
            return this;
        }


        public void Notify(object data)
        {
            IExcelObserver s = this.excelObserver;
            if (s == null)
            {
                return;
            }
            try
            {
                // Observer exceptions are logged rather than thrown, so they do not break the
                // request callback that calls Notify.
                this.excelObserver.OnNext(data);
            }
            catch (Exception ex)
            {
                Exception e = ex;
                Log.Error(e, false);
            }
        }
        /// <summary>
        /// Dispos and unsubscribe
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if(SpCli != null)
                    SpCli.Unsubscribe(this);
            }
            catch (Exception e)
            {
                Log.Error(e as Exception, false);
            }
        }

        public override void Connect(AESpcNET.BoolResponseCallback connectionCallback = null)
        {
            try
            {
                // A missing, busy or disconnected client sends BroadcastError.Connection, and
                // connectionCallback is never called.
                if (SpCli == null
                    || SpCli.IsBusy
                    || SpCli.ConnectionStatus == SpcConnectionStatus.Disconnected)
                {
                    this.Notify(BroadcastError.Connection);
                    return;
                }
                // Replaces any earlier value while the request is pending.
                Notify(string.Empty);
                DataSetBusiness.Instance.Request(Entity, (data) =>
                {
                    Notify(data);
                    // connectionCallback gets true only after data arrives; this method never
                    // passes it false.
                    if (connectionCallback != null)
                        connectionCallback(true);
                });

            }
            catch (Exception e)
            {
                Log.Error(e, false);
                // On an exception the observer gets BroadcastError.Error and connectionCallback is
                // not called.
                Notify(BroadcastError.Error);
            }
        }

        /// <summary>
        /// Does nothing; unregistering happens only in Dispose.
        /// </summary>
        public override void Disconnect() { }
    }
}
