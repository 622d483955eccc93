/*
 * Lists SII event kinds and adds extension methods that classify them as delete, redeliver or
 * transfer. The methods also list the events that share an event's transfer/non-transfer category
 * and give the event's SQL text. Each predicate is a fixed membership check over named members.
 */
using System.Collections.Generic;

namespace VATReportingFiler
{
    public enum SIIEvent
    {
        NEW_OUT,
        NEW_IN,
        DELETE_IN,
        DELETE_OUT,
        REDELIVER_IN,
        REDELIVER_OUT,
        TRANSFER_IN,
        TRANSFER_OUT,
        REDELIVER_TRANSFER_IN,
        REDELIVER_TRANSFER_OUT,
        DELETE_TRANSFER_IN,
        DELETE_TRANSFER_OUT,
        CLEARING_IN,
        CLEARING_OUT,
        NEW_TRAVELLER,
        REDELIVER_TRAVELLER,
        DELETE_TRAVELLER
    }

    public static class SIIEventsExtensions
    {
        public static bool IsDeleteEvent(this SIIEvent siiEvent)
        {
            if (siiEvent == SIIEvent.DELETE_IN ||
                siiEvent == SIIEvent.DELETE_OUT ||
                siiEvent == SIIEvent.DELETE_TRANSFER_IN ||
                siiEvent == SIIEvent.DELETE_TRANSFER_OUT ||
                siiEvent == SIIEvent.DELETE_TRAVELLER)
            {
                return true;
            }

            return false;
        }

        public static bool IsRedeliverEvent(this SIIEvent siiEvent)
        {
            if (siiEvent == SIIEvent.REDELIVER_IN ||
                siiEvent == SIIEvent.REDELIVER_OUT ||
                siiEvent == SIIEvent.REDELIVER_TRANSFER_IN ||
                siiEvent == SIIEvent.REDELIVER_TRANSFER_OUT ||
                siiEvent == SIIEvent.REDELIVER_TRAVELLER)
            {
                return true;
            }

            return false;
        }

        public static bool IsTransferEvent(this SIIEvent siiEvent)
        {
            // Six of the seventeen members count as transfers, including the redeliver and delete
            // transfer variants.
            if (siiEvent == SIIEvent.TRANSFER_IN ||
                siiEvent == SIIEvent.TRANSFER_OUT ||
                siiEvent == SIIEvent.REDELIVER_TRANSFER_IN ||
                siiEvent == SIIEvent.REDELIVER_TRANSFER_OUT ||
                siiEvent == SIIEvent.DELETE_TRANSFER_IN ||
                siiEvent == SIIEvent.DELETE_TRANSFER_OUT)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yields every event with the same IsTransferEvent result as the argument, in declaration
        /// order, and includes the argument itself. For example, NEW_IN yields the eleven
        /// non-transfer events, while TRANSFER_IN yields the six transfer ones.
        /// </summary>
        public static IEnumerable<SIIEvent> EventsOfSameCategory(this SIIEvent siiEvent)
        {
            var allEvents = (SIIEvent[]) System.Enum.GetValues(typeof(SIIEvent));

            foreach (var otherSiiEvent in allEvents)
            {
                if (siiEvent.IsTransferEvent() != otherSiiEvent.IsTransferEvent())
                    continue;
                
                yield return otherSiiEvent;
            }
        }

        /// <summary>
        /// Returns the member name unchanged, for example NEW_OUT gives "NEW_OUT".
        /// </summary>
        public static string AsSqlString(this SIIEvent siiEvent)
        {
            return siiEvent.ToString();
        }
    }
}
