/*
 * Lists the kinds of SII event, with helpers that group them as delete, redeliver or transfer
 * events, find events sharing the transfer flag, and give each event's SQL text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VATReportingFiler
{
    /// <summary>
    /// Program aggregates events in this declaration order, so reordering members changes
    /// processing order.
    /// </summary>
    public enum SiiEvent
    {
        NEW_INVOICE,
        NEW_SUPPLIES_BADEBTAMOUNTRELIEF,
        DELETE_INVOICE,
        DELETE_SUPPLIES_BADEBTAMOUNTRELIEF,
        REDELIVER,
        REDELIVER_SUPPLIES_BADEBTAMOUNTRELIEF,
        ADD_TRANSFER_INVOICE,
        ADD_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF,
        REDELIVER_TRANSFER_INVOICE,
        REDELIVER_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF,
        DELETE_TRANSFER_INVOICE,
        DELETE_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF,
        DELETE_TRAVELLER
    }

    public static class SiiEventsExtensions
    {
        /// <summary>
        /// True for all five DELETE_ members, including DELETE_TRAVELLER.
        /// </summary>
        public static bool IsDeleteEvent(this SiiEvent siiEvent)
        {
            switch (siiEvent)
            {
                case SiiEvent.DELETE_INVOICE:
                case SiiEvent.DELETE_SUPPLIES_BADEBTAMOUNTRELIEF:
                case SiiEvent.DELETE_TRANSFER_INVOICE:
                case SiiEvent.DELETE_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF:
                case SiiEvent.DELETE_TRAVELLER:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the four REDELIVER members.
        /// </summary>
        public static bool IsRedeliverEvent(this SiiEvent siiEvent)
        {
            switch (siiEvent)
            {
                case SiiEvent.REDELIVER:
                case SiiEvent.REDELIVER_SUPPLIES_BADEBTAMOUNTRELIEF:
                case SiiEvent.REDELIVER_TRANSFER_INVOICE:
                case SiiEvent.REDELIVER_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for the six members containing TRANSFER, whatever their action.
        /// </summary>
        public static bool IsTransferEvent(this SiiEvent siiEvent)
        {
            switch (siiEvent)
            {
                case SiiEvent.ADD_TRANSFER_INVOICE:
                case SiiEvent.ADD_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF:
                case SiiEvent.REDELIVER_TRANSFER_INVOICE:
                case SiiEvent.REDELIVER_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF:
                case SiiEvent.DELETE_TRANSFER_INVOICE:
                case SiiEvent.DELETE_TRANSFER_SUPPLIES_BADEBTAMOUNTRELIEF:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Groups by the transfer flag alone and includes the event itself; e.g. NEW_INVOICE yields
        /// the seven non-transfer members, DELETE_TRAVELLER among them.
        /// </summary>
        public static IEnumerable<SiiEvent> EventsOfSameCategory(this SiiEvent siiEvent)
        {
            return ((SiiEvent[])Enum.GetValues(typeof(SiiEvent))).Where(e => siiEvent.IsTransferEvent() == e.IsTransferEvent());
        }

        public static string AsSqlString(this SiiEvent siiEvent)
        {
            // Uses the member name verbatim, e.g. "DELETE_INVOICE", so renaming a member changes
            // the SQL value.
            return siiEvent.ToString();
        }
    }
}
