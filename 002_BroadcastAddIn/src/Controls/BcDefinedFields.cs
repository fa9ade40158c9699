/*
 * Holds the quote field codes as string constants, listed in alphabetical order of their names.
 * The string value, not the constant name, is the code that must match what the server knows.
 * Related codes share a stem with a prefix or suffix, such as DATA_ and HORA_ for dates and times,
 * BOLSA_ for exchanges and QTD_ for sizes.
 */
namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Quote field codes that the BCH assistant offers when the server knows them: the common
    /// fields, and with "company data" checked the company fields as well.
    /// </summary>
    public static class BcDefinedFields
    {
        /// <summary>
        /// Open has an absolute code (ABE) and a relative one (ABE_REL), and each has its own date
        /// and time codes built on its own stem.
        /// </summary>
        public const string AbsoluteOpen = "ABE";
        public const string AbsoluteOpenDate = "DATA_ABE";
        public const string AbsoluteOpenTime = "HORA_ABE";
        /// <summary>
        /// Ask, bid and trade each have a base code plus BOLSA_ and QTD_ variants for exchange and
        /// size, so OFV gives BOLSA_OFV and QTD_OFV.
        /// </summary>
        public const string Ask = "OFV";
        public const string AskExchange = "BOLSA_OFV";
        public const string AskSize = "QTD_OFV";
        public const string AssetClass = "CLASSE";
        public const string AverageVolume = "VOL_MED";
        public const string AverageVolume3Month = "VOL_MED_3M";
        public const string AverageVolume5Day = "VOL_MED_5D";
        public const string Bid = "OFC";
        public const string BidExchange = "BOLSA_OFC";
        public const string BidSize = "QTD_OFC";
        public const string BroadcastPV = "PV";
        public const string BroadcastSV = "SV";
        public const string BroadcastTime = "HOR";
        public const string CompanyName = "NOM";
        public const string Country = "PAIS";
        public const string Currency = "MOEDA";
        public const string Exchange = "BOLSA";
        public const string Group = "GRUPO";
        public const string Ignore = "IGNORAR";
        public const string Industry = "INDUSTRIA";
        public const string LocalSymbol = "COD";
        /// <summary>
        /// LowPrice (MIN) and MarketDayLow (MIN_DIA) are separate codes, while MarketDayHigh has
        /// only MAX; the period lows append a week count and S, as in MIN_13S.
        /// </summary>
        public const string LowPrice = "MIN";
        public const string Market13WeekLow = "MIN_13S";
        public const string Market26WeekLow = "MIN_26S";
        public const string Market4WeekLow = "MIN_4S";
        public const string Market52WeekLow = "MIN_52S";
        public const string MarketCap = "VAL_MERCADO";
        public const string MarketCloseDate = "DATA_FEC";
        public const string MarketCloseTime = "HORA_FEC";
        public const string MarketDayHigh = "MAX";
        public const string MarketDayLow = "MIN_DIA";
        public const string NAV = "NAV";
        public const string NetAssetValue = "VAL_PATRIM";
        public const string NetAum = "PL";
        public const string Nominal = "NOMINAL";
        /// <summary>
        /// Percentage codes use the OSC_ stem and Return codes the RET_ stem, with the shared
        /// suffixes SEM, MES, TRI and ANO; only OSC adds week counts, 5D and TOTAL.
        /// </summary>
        public const string Percentage13Week = "OSC_13S";
        public const string Percentage26Week = "OSC_26S";
        public const string Percentage4Week = "OSC_4S";
        public const string Percentage52Week = "OSC_52S";
        public const string Percentage5Day = "OSC_5D";
        public const string PercentageMonth = "OSC_MES";
        public const string PercentageQuarter = "OSC_TRI";
        public const string PercentageTotalReturn = "OSC_TOTAL";
        public const string PercentageWeek = "OSC_SEM";
        public const string PercentageYear = "OSC_ANO";
        /// <summary>
        /// Look codes up by constant, since a date or time code's stem need not match its price
        /// constant: MarketCloseDate is DATA_FEC although FEC itself is PreviousClose.
        /// </summary>
        public const string PreviousClose = "FEC";
        public const string PreviousClose5Day = "FEC_5D";
        public const string PreviousCloseDate = "DATA_FEC_ANT";
        public const string PreviousCloseTime = "HORA_FEC_ANT";
        public const string PreviousMarketClose = "FEC_ANT";
        public const string PreviousMarketCloseDate = "DATA_FEC_MERC_ANT";
        public const string PreviousMarketCloseTime = "HORA_FEC_MERC_ANT";
        public const string PricingValidTime = "HORA_VALIDADE";
        public const string RelativeOpen = "ABE_REL";
        public const string RelativeOpenDate = "DATA_ABE_REL";
        public const string RelativeOpenTime = "HORA_ABE_REL";
        public const string Return = "RET";
        public const string ReturnMonth = "RET_MES";
        public const string ReturnQuarter = "RET_TRI";
        public const string ReturnWeek = "RET_SEM";
        public const string ReturnYear = "RET_ANO";
        public const string Sector = "SETOR";
        public const string Source = "FONTE";
        public const string Trade = "ULT";
        public const string TradeExchange = "BOLSA_ULT";
        public const string TradeSize = "QTD_ULT";
        /// <summary>
        /// Volume codes start with VOL or QTD; VolumeLastTrade (QTD_ULT_NEG) differs from TradeSize
        /// (QTD_ULT) only by its suffix.
        /// </summary>
        public const string VolumeAvgDay = "VOL_MED_DIA";
        public const string VolumeCurrentDay = "VOL";
        public const string VolumeCurrentDayLast = "VOL_ULT";
        public const string VolumeLastTrade = "QTD_ULT_NEG";
        public const string VolumeMonth = "VOL_MES";
        public const string VolumePreviousDay = "VOL_ANT";
        /// <summary>
        /// The Vw group puts VW_ before the bid and ask stems and adds _NAT for the natural
        /// variants; VwAverage is VWAP, with no underscore.
        /// </summary>
        public const string VwAverage = "VWAP";
        public const string VwBid = "VW_OFC";
        public const string VwNaturalAsk = "VW_OFV_NAT";
        public const string VwNaturalBid = "VW_OFC_NAT";
        public const string VwPrice = "VW_PRECO";
    }
}
