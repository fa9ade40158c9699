/*
 * Turns a worksheet call's symbol and search terms into a data-set entity, matches it to a
 * configured server table command, and turns the returned table into a typed matrix. A single
 * shared instance is created on first access.
 */
using System;
using System.Linq;
using AESpcNET;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Business
{
	public class DataSetBusiness : ContentBaseBusiness<DataSetEntity>
	{
		private static DataSetBusiness _instance;
		public static DataSetBusiness Instance { get { return _instance ?? (_instance = new DataSetBusiness()); } }

		private DataSetBusiness()
		{ }

		public DataSetEntity Validate(object symbolParam, object[] searchParams, object[] optionalParams)
		{
			// Returns null, meaning no request, when the symbol is invalid or no search terms were
			// given.
			if (!XLApp.IsValid(symbolParam) || searchParams == null || searchParams.Length == 0) return null;
			var caller = XLApp.GetCaller();
			if ((ExcelReference)caller == null) return null;
			// The search terms are joined with the item separator and upper-cased, so the same
			// terms match a command key in any letter case.
			return new DataSetEntity((ExcelReference)caller, symbolParam.GetValue<string>(), String.Join(Resources.ItemSeparationChar, searchParams).ToUpper(), optionalParams);
		}

		protected override bool RequestInternal(DataSetEntity entity, Action<object> callback, out ContentProxyCommand command)
		{
			ServerCommand cmd;
			command = null;
			// An unknown search key reports a ContentProxy error through the callback and yields
			// no command.
			if (!Service.ServerConfiguration.Commands.TryGetValue(entity.SearchKey, out cmd)) { callback(BroadcastError.ContentProxy); return false; }
			command = new ContentProxyCommand(cmd.Id, ContentProxyType.Table);
			string val;
			foreach (ServerCommand.Parameter param in cmd.Parameters)
			{
				// Command parameters with no matching entity property are left out rather than
				// sent empty.
				if (!entity.TryGetPropertyValue(param.Key, out val)) continue;
				command.SetParameter(param.Id, val, ParameterType.Text);
			}
			return true;
		}

		protected override object[,] ResponseInternal(DataSetEntity entity, string commandText, ContentProxyTable table)
		{
			var list = GetTypedList(entity, table);
			FillFieldList(entity, table);
			return GetTypedMatrix(entity, list);
		}
	}
}
