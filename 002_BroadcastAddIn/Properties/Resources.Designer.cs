//------------------------------------------------------------------------------
// Strongly-typed accessor of Properties/Resources.resx, written by hand in the form that the
// resource designer generates: each property reads its entry through the ResourceManager.
//------------------------------------------------------------------------------

namespace Broadcast.AddIn.Properties
{
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Broadcast.AddIn.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up an entry by its key, for keys that are not identifiers (e.g. "COMMON>EMPTY").
        /// </summary>
        internal static string Get(string key)
        {
            return ResourceManager.GetString(key, resourceCulture);
        }

        /// <summary>
        /// Hidden string: declared where the code names it, its text is not given here.
        /// </summary>
        internal static string Ⴍ(int a, int b, int c)
        {
            return null;
        }

        internal static class ProtocolProvider
        {
            internal static string ItemRemoved => ResourceManager.GetString("ProtocolProvider_ItemRemoved", resourceCulture);
        }

        internal static string _date => ResourceManager.GetString("_date", resourceCulture);
        internal static string _time => ResourceManager.GetString("_time", resourceCulture);
        internal static string _tree => ResourceManager.GetString("_tree", resourceCulture);
        internal static string AdditionalResults => ResourceManager.GetString("AdditionalResults", resourceCulture);
        internal static string AETP_FIELD => ResourceManager.GetString("AETP_FIELD", resourceCulture);
        internal static string ApiAction => ResourceManager.GetString("ApiAction", resourceCulture);
        internal static string AssistantBCHUserControlAscendingRadio => ResourceManager.GetString("AssistantBCHUserControlAscendingRadio", resourceCulture);
        internal static string AssistantBCHUserControlCheckBoxTitleValue => ResourceManager.GetString("AssistantBCHUserControlCheckBoxTitleValue", resourceCulture);
        internal static string AssistantBCHUserControlDadosDeCompanhiaCheckBox => ResourceManager.GetString("AssistantBCHUserControlDadosDeCompanhiaCheckBox", resourceCulture);
        internal static string AssistantBCHUserControlDateFormat => ResourceManager.GetString("AssistantBCHUserControlDateFormat", resourceCulture);
        internal static string AssistantBCHUserControlDatesLabel => ResourceManager.GetString("AssistantBCHUserControlDatesLabel", resourceCulture);
        internal static string AssistantBCHUserControlDateToolTipLine1 => ResourceManager.GetString("AssistantBCHUserControlDateToolTipLine1", resourceCulture);
        internal static string AssistantBCHUserControlDateToolTipLine2 => ResourceManager.GetString("AssistantBCHUserControlDateToolTipLine2", resourceCulture);
        internal static string AssistantBCHUserControlDateToolTipLine3 => ResourceManager.GetString("AssistantBCHUserControlDateToolTipLine3", resourceCulture);
        internal static string AssistantBCHUserControlDescendingRadio => ResourceManager.GetString("AssistantBCHUserControlDescendingRadio", resourceCulture);
        internal static string AssistantBCHUserControlEndDateLabel => ResourceManager.GetString("AssistantBCHUserControlEndDateLabel", resourceCulture);
        internal static string AssistantBCHUserControlFieldsLabel => ResourceManager.GetString("AssistantBCHUserControlFieldsLabel", resourceCulture);
        internal static string AssistantBCHUserControlFunctionName => ResourceManager.GetString("AssistantBCHUserControlFunctionName", resourceCulture);
        internal static string AssistantBCHUserControlIntradayPeriodFormat => ResourceManager.GetString("AssistantBCHUserControlIntradayPeriodFormat", resourceCulture);
        internal static string AssistantBCHUserControlIntradayPeriodLabel => ResourceManager.GetString("AssistantBCHUserControlIntradayPeriodLabel", resourceCulture);
        internal static string AssistantBCHUserControlIntradayPeriodToolTip => ResourceManager.GetString("AssistantBCHUserControlIntradayPeriodToolTip", resourceCulture);
        internal static string AssistantBCHUserControlNominalValuesCheckBox => ResourceManager.GetString("AssistantBCHUserControlNominalValuesCheckBox", resourceCulture);
        internal static string AssistantBCHUserControlNumberLinesCheckBox => ResourceManager.GetString("AssistantBCHUserControlNumberLinesCheckBox", resourceCulture);
        internal static string AssistantBCHUserControlOptionsGroupBox => ResourceManager.GetString("AssistantBCHUserControlOptionsGroupBox", resourceCulture);
        internal static string AssistantBCHUserControlPeriodDaily => ResourceManager.GetString("AssistantBCHUserControlPeriodDaily", resourceCulture);
        internal static string AssistantBCHUserControlPeriodIntraday => ResourceManager.GetString("AssistantBCHUserControlPeriodIntraday", resourceCulture);
        internal static string AssistantBCHUserControlPeriodLabel => ResourceManager.GetString("AssistantBCHUserControlPeriodLabel", resourceCulture);
        internal static string AssistantBCHUserControlPeriodMonthly => ResourceManager.GetString("AssistantBCHUserControlPeriodMonthly", resourceCulture);
        internal static string AssistantBCHUserControlPeriodQuarter => ResourceManager.GetString("AssistantBCHUserControlPeriodQuarter", resourceCulture);
        internal static string AssistantBCHUserControlPeriodSelectorMessage => ResourceManager.GetString("AssistantBCHUserControlPeriodSelectorMessage", resourceCulture);
        internal static string AssistantBCHUserControlSideMenuTitle => ResourceManager.GetString("AssistantBCHUserControlSideMenuTitle", resourceCulture);
        internal static string AssistantBCHUserControlSortCheckBox => ResourceManager.GetString("AssistantBCHUserControlSortCheckBox", resourceCulture);
        internal static string AssistantBCHUserControlSortFieldItem1 => ResourceManager.GetString("AssistantBCHUserControlSortFieldItem1", resourceCulture);
        internal static string AssistantBCHUserControlSortFieldItem2 => ResourceManager.GetString("AssistantBCHUserControlSortFieldItem2", resourceCulture);
        internal static string AssistantBCHUserControlSortFieldItem3 => ResourceManager.GetString("AssistantBCHUserControlSortFieldItem3", resourceCulture);
        internal static string AssistantBCHUserControlSortFieldItem4 => ResourceManager.GetString("AssistantBCHUserControlSortFieldItem4", resourceCulture);
        internal static string AssistantBCHUserControlSortFieldLabel => ResourceManager.GetString("AssistantBCHUserControlSortFieldLabel", resourceCulture);
        internal static string AssistantBCHUserControlSymbolDefault => ResourceManager.GetString("AssistantBCHUserControlSymbolDefault", resourceCulture);
        internal static string AssistantBCHUserControlSymbolLabel => ResourceManager.GetString("AssistantBCHUserControlSymbolLabel", resourceCulture);
        internal static string AssistantBCHUserControlSymbolToolTip => ResourceManager.GetString("AssistantBCHUserControlSymbolToolTip", resourceCulture);
        internal static string AssistantBCHUserControlTitleCheckBox => ResourceManager.GetString("AssistantBCHUserControlTitleCheckBox", resourceCulture);
        internal static string AssistantBCHUserControlTopic => ResourceManager.GetString("AssistantBCHUserControlTopic", resourceCulture);
        internal static string AssistantBCHUserControlValueDown => ResourceManager.GetString("AssistantBCHUserControlValueDown", resourceCulture);
        internal static string AssistantBCHUserControlValueI => ResourceManager.GetString("AssistantBCHUserControlValueI", resourceCulture);
        internal static string AssistantBCHUserControlValueNominal => ResourceManager.GetString("AssistantBCHUserControlValueNominal", resourceCulture);
        internal static string AssistantBCHUserControlValueP => ResourceManager.GetString("AssistantBCHUserControlValueP", resourceCulture);
        internal static string AssistantBCHUserControlValueQ => ResourceManager.GetString("AssistantBCHUserControlValueQ", resourceCulture);
        internal static string AssistantBCHUserControlValueRelativePriceAsquireCheckBoxToolTip => ResourceManager.GetString("AssistantBCHUserControlValueRelativePriceAsquireCheckBoxToolTip", resourceCulture);
        internal static string AssistantBCHUserControlValueTitle => ResourceManager.GetString("AssistantBCHUserControlValueTitle", resourceCulture);
        internal static string AssistantBCHUserControlValueUp => ResourceManager.GetString("AssistantBCHUserControlValueUp", resourceCulture);
        internal static string AssistantBCHUserControlValueYes => ResourceManager.GetString("AssistantBCHUserControlValueYes", resourceCulture);
        internal static string AutoComOut => ResourceManager.GetString("AutoComOut", resourceCulture);
        internal static string BackupFileNameExtension => ResourceManager.GetString("BackupFileNameExtension", resourceCulture);
        internal static string BBCommand => ResourceManager.GetString("BBCommand", resourceCulture);
        internal static string BcLink => ResourceManager.GetString("BcLink", resourceCulture);
        internal static string BcLink_Error_Format => ResourceManager.GetString("BcLink_Error_Format", resourceCulture);
        internal static string BcLinkFormat => ResourceManager.GetString("BcLinkFormat", resourceCulture);
        internal static string BcLinkStatus_GetData_Format => ResourceManager.GetString("BcLinkStatus_GetData_Format", resourceCulture);
        internal static string BcpProviderServer_ConnectDataExecuting => ResourceManager.GetString("BcpProviderServer_ConnectDataExecuting", resourceCulture);
        internal static string BcpProviderServer_DisconnectDataExecuting => ResourceManager.GetString("BcpProviderServer_DisconnectDataExecuting", resourceCulture);
        internal static string BcpProviderServer_UnsupportedTopic => ResourceManager.GetString("BcpProviderServer_UnsupportedTopic", resourceCulture);
        internal static string Broadcast_Error_Format => ResourceManager.GetString("Broadcast_Error_Format", resourceCulture);
        internal static string Broadcast_Warning_Format => ResourceManager.GetString("Broadcast_Warning_Format", resourceCulture);
        internal static string BroadcastTraceListener_Header => ResourceManager.GetString("BroadcastTraceListener_Header", resourceCulture);
        internal static string BroadcastTraceListener_ModuleList => ResourceManager.GetString("BroadcastTraceListener_ModuleList", resourceCulture);
        internal static string Cmd_OK => ResourceManager.GetString("Cmd_OK", resourceCulture);
        internal static string CommonDynamicList_colFormatCondition_Header_Text => ResourceManager.GetString("CommonDynamicList_colFormatCondition_Header_Text", resourceCulture);
        internal static string Const_qbMarc4extwServer => ResourceManager.GetString("Const_qbMarc4extwServer", resourceCulture);
        internal static string ContributorValidator_GetStatus_HourLabel => ResourceManager.GetString("ContributorValidator_GetStatus_HourLabel", resourceCulture);
        internal static string ContributorValidator_GetStatus_Interval => ResourceManager.GetString("ContributorValidator_GetStatus_Interval", resourceCulture);
        internal static string ContributorValidator_GetStatus_IntervalRTF => ResourceManager.GetString("ContributorValidator_GetStatus_IntervalRTF", resourceCulture);
        internal static string ContributorValidator_ValidateRule_FinalField => ResourceManager.GetString("ContributorValidator_ValidateRule_FinalField", resourceCulture);
        internal static string ContributorValidator_ValidateRule_InitialDynamic => ResourceManager.GetString("ContributorValidator_ValidateRule_InitialDynamic", resourceCulture);
        internal static string ContributorValidator_ValidateRule_InitialField => ResourceManager.GetString("ContributorValidator_ValidateRule_InitialField", resourceCulture);
        internal static string ContributorValidator_ValidateRule_Service => ResourceManager.GetString("ContributorValidator_ValidateRule_Service", resourceCulture);
        internal static string DateFieldBC => ResourceManager.GetString("DateFieldBC", resourceCulture);
        internal static string DateTime_Format_D => ResourceManager.GetString("DateTime_Format_D", resourceCulture);
        internal static string DateTime_Format_S => ResourceManager.GetString("DateTime_Format_S", resourceCulture);
        internal static string DDEConverter_FormulaBase => ResourceManager.GetString("DDEConverter_FormulaBase", resourceCulture);
        internal static string DefaultBcLinkServerConfiguration => ResourceManager.GetString("DefaultBcLinkServerConfiguration", resourceCulture);
        internal static string DefaultServerConfiguration => ResourceManager.GetString("DefaultServerConfiguration", resourceCulture);
        internal static string DefaultTopic => ResourceManager.GetString("DefaultTopic", resourceCulture);
        internal static string Err_Application_Nothing => ResourceManager.GetString("Err_Application_Nothing", resourceCulture);
        internal static string ERROR_CONTENT_PROXY => ResourceManager.GetString("ERROR_CONTENT_PROXY", resourceCulture);
        internal static string ERROR_CONTENT_PROXY_FIELD => ResourceManager.GetString("ERROR_CONTENT_PROXY_FIELD", resourceCulture);
        internal static string Error_Request => ResourceManager.GetString("Error_Request", resourceCulture);
        internal static string Error_Rule => ResourceManager.GetString("Error_Rule", resourceCulture);
        internal static string Exception_Error_Format => ResourceManager.GetString("Exception_Error_Format", resourceCulture);
        internal static string EXECUTION => ResourceManager.GetString("EXECUTION", resourceCulture);
        internal static string FaultLogName => ResourceManager.GetString("FaultLogName", resourceCulture);
        internal static string FieldContentProvider => ResourceManager.GetString("FieldContentProvider", resourceCulture);
        internal static string FieldName => ResourceManager.GetString("FieldName", resourceCulture);
        internal static string FieldRankForReport => ResourceManager.GetString("FieldRankForReport", resourceCulture);
        internal static string FieldRevision => ResourceManager.GetString("FieldRevision", resourceCulture);
        internal static string FieldTimeColumn => ResourceManager.GetString("FieldTimeColumn", resourceCulture);
        internal static string FieldTitle => ResourceManager.GetString("FieldTitle", resourceCulture);
        internal static string FileName_bcLinkHelpFile => ResourceManager.GetString("FileName_bcLinkHelpFile", resourceCulture);
        internal static string FileName_helpFile => ResourceManager.GetString("FileName_helpFile", resourceCulture);
        internal static string FnBC_O => ResourceManager.GetString("FnBC_O", resourceCulture);
        internal static string GetConfigurationCommand => ResourceManager.GetString("GetConfigurationCommand", resourceCulture);
        internal static string IntradayIOError => ResourceManager.GetString("IntradayIOError", resourceCulture);
        internal static string ItemSeparationChar => ResourceManager.GetString("ItemSeparationChar", resourceCulture);
        internal static string Msg_FailUnprotectWorkbook => ResourceManager.GetString("Msg_FailUnprotectWorkbook", resourceCulture);
        internal static string Msg_FailUnprotectWorksheet => ResourceManager.GetString("Msg_FailUnprotectWorksheet", resourceCulture);
        internal static string Msg_InputPassword => ResourceManager.GetString("Msg_InputPassword", resourceCulture);
        internal static string No_400 => ResourceManager.GetString("No_400", resourceCulture);
        internal static string No_401 => ResourceManager.GetString("No_401", resourceCulture);
        internal static string No_402 => ResourceManager.GetString("No_402", resourceCulture);
        internal static string No_509 => ResourceManager.GetString("No_509", resourceCulture);
        internal static string No_510 => ResourceManager.GetString("No_510", resourceCulture);
        internal static string No_512 => ResourceManager.GetString("No_512", resourceCulture);
        internal static string No_513 => ResourceManager.GetString("No_513", resourceCulture);
        internal static string No_514 => ResourceManager.GetString("No_514", resourceCulture);
        internal static string No_515 => ResourceManager.GetString("No_515", resourceCulture);
        internal static string No_516 => ResourceManager.GetString("No_516", resourceCulture);
        internal static string No_519 => ResourceManager.GetString("No_519", resourceCulture);
        internal static string No_520 => ResourceManager.GetString("No_520", resourceCulture);
        internal static string No_808 => ResourceManager.GetString("No_808", resourceCulture);
        internal static string No_811 => ResourceManager.GetString("No_811", resourceCulture);
        internal static string Path_helpLocation => ResourceManager.GetString("Path_helpLocation", resourceCulture);
        internal static string PeriodTypeParameter => ResourceManager.GetString("PeriodTypeParameter", resourceCulture);
        internal static string PointDecimal => ResourceManager.GetString("PointDecimal", resourceCulture);
        internal static string ProgId_Marc4extwServer => ResourceManager.GetString("ProgId_Marc4extwServer", resourceCulture);
        internal static string ProgId_MarcSource => ResourceManager.GetString("ProgId_MarcSource", resourceCulture);
        internal static string QlinkTitle => ResourceManager.GetString("QlinkTitle", resourceCulture);
        internal static string R_ITEMFORMULA => ResourceManager.GetString("R_ITEMFORMULA", resourceCulture);
        internal static string ResourceAssistantDate => ResourceManager.GetString("ResourceAssistantDate", resourceCulture);
        internal static string ResourceEquityFilterOptionQuarter => ResourceManager.GetString("ResourceEquityFilterOptionQuarter", resourceCulture);
        internal static string ResourceValueDaily => ResourceManager.GetString("ResourceValueDaily", resourceCulture);
        internal static string ResourceValueIntraday => ResourceManager.GetString("ResourceValueIntraday", resourceCulture);
        internal static string ResourceValueMonth => ResourceManager.GetString("ResourceValueMonth", resourceCulture);
        internal static string RTD_SHOW_TITLE => ResourceManager.GetString("RTD_SHOW_TITLE", resourceCulture);
        internal static string RTD_TYPE_LINE => ResourceManager.GetString("RTD_TYPE_LINE", resourceCulture);
        internal static string RTD_TYPE_ORDER_DOWN => ResourceManager.GetString("RTD_TYPE_ORDER_DOWN", resourceCulture);
        internal static string RTD_TYPE_ORDER_UP => ResourceManager.GetString("RTD_TYPE_ORDER_UP", resourceCulture);
        internal static string RTDServerStarted => ResourceManager.GetString("RTDServerStarted", resourceCulture);
        internal static string RTDServerStopped => ResourceManager.GetString("RTDServerStopped", resourceCulture);
        internal static string RtdTopicEndDate => ResourceManager.GetString("RtdTopicEndDate", resourceCulture);
        internal static string RtdTopicFirstEventTime => ResourceManager.GetString("RtdTopicFirstEventTime", resourceCulture);
        internal static string RtdTopicLastEventTime => ResourceManager.GetString("RtdTopicLastEventTime", resourceCulture);
        internal static string RtdTopicMaterial => ResourceManager.GetString("RtdTopicMaterial", resourceCulture);
        internal static string RtdTopicSpecName => ResourceManager.GetString("RtdTopicSpecName", resourceCulture);
        internal static string RtdTopicStartDate => ResourceManager.GetString("RtdTopicStartDate", resourceCulture);
        internal static string RuleGrid_ConditionText => ResourceManager.GetString("RuleGrid_ConditionText", resourceCulture);
        internal static string RuleGrid_FieldText => ResourceManager.GetString("RuleGrid_FieldText", resourceCulture);
        internal static string RuleGrid_FinalComparerText => ResourceManager.GetString("RuleGrid_FinalComparerText", resourceCulture);
        internal static string RuleGrid_FinalValueText => ResourceManager.GetString("RuleGrid_FinalValueText", resourceCulture);
        internal static string RuleGrid_InitalComparerText => ResourceManager.GetString("RuleGrid_InitalComparerText", resourceCulture);
        internal static string RuleGrid_InitialValueText => ResourceManager.GetString("RuleGrid_InitialValueText", resourceCulture);
        internal static string RuleGrid_SymbolText => ResourceManager.GetString("RuleGrid_SymbolText", resourceCulture);
        internal static string RuleGrid_ValueTypeText => ResourceManager.GetString("RuleGrid_ValueTypeText", resourceCulture);
        internal static string Send => ResourceManager.GetString("Send", resourceCulture);
        internal static string Server_Error => ResourceManager.GetString("Server_Error", resourceCulture);
        internal static string Server_Http_Lost => ResourceManager.GetString("Server_Http_Lost", resourceCulture);
        internal static string Server_Incorrect_Series => ResourceManager.GetString("Server_Incorrect_Series", resourceCulture);
        internal static string Server_Invalid_Symbol => ResourceManager.GetString("Server_Invalid_Symbol", resourceCulture);
        internal static string Server_PageNotFound => ResourceManager.GetString("Server_PageNotFound", resourceCulture);
        internal static string Server_Spc_Disconnect => ResourceManager.GetString("Server_Spc_Disconnect", resourceCulture);
        internal static string Server_Warning_Log => ResourceManager.GetString("Server_Warning_Log", resourceCulture);
        internal static string ServerCallbackStatuSpcNotStarted => ResourceManager.GetString("ServerCallbackStatuSpcNotStarted", resourceCulture);
        internal static string ServerConfigurationApi => ResourceManager.GetString("ServerConfigurationApi", resourceCulture);
        internal static string ServerStarted => ResourceManager.GetString("ServerStarted", resourceCulture);
        internal static string ServerStopped => ResourceManager.GetString("ServerStopped", resourceCulture);
        internal static string Service => ResourceManager.GetString("Service", resourceCulture);
        internal static string SnapshotDialog => ResourceManager.GetString("SnapshotDialog", resourceCulture);
        internal static string SpcConnectionNotSpecifiedAtConfiguration => ResourceManager.GetString("SpcConnectionNotSpecifiedAtConfiguration", resourceCulture);
        internal static string SPC命令状态_01 => ResourceManager.GetString("SPC命令状态_01", resourceCulture);
        internal static string SPC已连接 => ResourceManager.GetString("SPC已连接", resourceCulture);
        internal static string SPC未授权 => ResourceManager.GetString("SPC未授权", resourceCulture);
        internal static string SPC消息_01 => ResourceManager.GetString("SPC消息_01", resourceCulture);
        internal static string SPC连接中 => ResourceManager.GetString("SPC连接中", resourceCulture);
        internal static string SPC连接失败 => ResourceManager.GetString("SPC连接失败", resourceCulture);
        internal static string SPC连接成功 => ResourceManager.GetString("SPC连接成功", resourceCulture);
        internal static string SPC连接错误_01 => ResourceManager.GetString("SPC连接错误_01", resourceCulture);
        internal static string SPC通讯服务器被成功释放 => ResourceManager.GetString("SPC通讯服务器被成功释放", resourceCulture);
        internal static string Streaming => ResourceManager.GetString("Streaming", resourceCulture);
        internal static string Symbol => ResourceManager.GetString("Symbol", resourceCulture);
        internal static string SymbolName => ResourceManager.GetString("SymbolName", resourceCulture);
        internal static string TERM_KEY_SEPARATOR => ResourceManager.GetString("TERM_KEY_SEPARATOR", resourceCulture);
        internal static string Time_Format => ResourceManager.GetString("Time_Format", resourceCulture);
        internal static string Topic => ResourceManager.GetString("Topic", resourceCulture);
        internal static string Translation_Ja_1038 => ResourceManager.GetString("Translation_Ja_1038", resourceCulture);
        internal static string Translation_Ja_1039 => ResourceManager.GetString("Translation_Ja_1039", resourceCulture);
        internal static string Value_Error_Format => ResourceManager.GetString("Value_Error_Format", resourceCulture);
        internal static string WizardConverter_ConversionTypeMessage => ResourceManager.GetString("WizardConverter_ConversionTypeMessage", resourceCulture);
        internal static string WizardConverter_Error_Backup_Message => ResourceManager.GetString("WizardConverter_Error_Backup_Message", resourceCulture);
        internal static string WizardConverter_Error_Cancel_Message => ResourceManager.GetString("WizardConverter_Error_Cancel_Message", resourceCulture);
        internal static string WizardConverter_Error_NotSaved_Hint => ResourceManager.GetString("WizardConverter_Error_NotSaved_Hint", resourceCulture);
        internal static string WizardConverter_Error_NotSaved_Message => ResourceManager.GetString("WizardConverter_Error_NotSaved_Message", resourceCulture);
        internal static string WizardConverter_Error_Unexpected_Message => ResourceManager.GetString("WizardConverter_Error_Unexpected_Message", resourceCulture);
        internal static string WizardConverter_Finish_Message => ResourceManager.GetString("WizardConverter_Finish_Message", resourceCulture);
        internal static string WizardConverter_HeaderText_Error => ResourceManager.GetString("WizardConverter_HeaderText_Error", resourceCulture);
        internal static string WizardConverter_HeaderText_Finish => ResourceManager.GetString("WizardConverter_HeaderText_Finish", resourceCulture);
        internal static string WizardConverter_HeaderText_Progress => ResourceManager.GetString("WizardConverter_HeaderText_Progress", resourceCulture);
        internal static string WizardConverter_HeaderText_Start => ResourceManager.GetString("WizardConverter_HeaderText_Start", resourceCulture);
        internal static string WizardConverter_HeaderText_UnConvertedCell => ResourceManager.GetString("WizardConverter_HeaderText_UnConvertedCell", resourceCulture);
        internal static string WizardConverter_HeaderTitle_Error => ResourceManager.GetString("WizardConverter_HeaderTitle_Error", resourceCulture);
        internal static string WizardConverter_HeaderTitle_Finish => ResourceManager.GetString("WizardConverter_HeaderTitle_Finish", resourceCulture);
        internal static string WizardConverter_HeaderTitle_Progress => ResourceManager.GetString("WizardConverter_HeaderTitle_Progress", resourceCulture);
        internal static string WizardConverter_HeaderTitle_Start => ResourceManager.GetString("WizardConverter_HeaderTitle_Start", resourceCulture);
        internal static string WizardConverter_HeaderTitle_UnConvertedCell => ResourceManager.GetString("WizardConverter_HeaderTitle_UnConvertedCell", resourceCulture);
        internal static string WizardConverter_NextButtonClick_Step_Message => ResourceManager.GetString("WizardConverter_NextButtonClick_Step_Message", resourceCulture);
        internal static string WizardConverter_UnConvertedCell_Message => ResourceManager.GetString("WizardConverter_UnConvertedCell_Message", resourceCulture);
        internal static string WizardConverterStep_Start_Message => ResourceManager.GetString("WizardConverterStep_Start_Message", resourceCulture);
        internal static string XmlDataRequest => ResourceManager.GetString("XmlDataRequest", resourceCulture);
        internal static string 启动交易服务器_01 => ResourceManager.GetString("启动交易服务器_01", resourceCulture);
        internal static string 已加载的SPC实例将尝试复用_01 => ResourceManager.GetString("已加载的SPC实例将尝试复用_01", resourceCulture);

        internal static global::System.Drawing.Bitmap trash => (global::System.Drawing.Bitmap)ResourceManager.GetObject("trash", resourceCulture);
    }
}
