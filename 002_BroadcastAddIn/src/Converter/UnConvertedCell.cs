/*
 * Holds a cell address and formula, gives them out as "address|formula" clipboard text, and treats
 * two cells as equal when their addresses match. PropertyChanged is raised only through the
 * private setters. Both constructors write the fields directly, so creating an instance raises no
 * event.
 */
using System;
using System.ComponentModel;
using Broadcast.AddIn.Interfaces;

namespace Broadcast.AddIn.Converter
{
  public class UnConvertedCell : IClipboardData, INotifyPropertyChanged, IEquatable<UnConvertedCell>
  {
    public static string AddressProperty = "Address";
    public static string FormulaProperty = "Formula";
    private string _address;
    private string _formula;

    public string Address
    {
      get
      {
        return this._address;
      }
      private set
      {
        this._address = value;
        this.OnPropertyChanged(UnConvertedCell.AddressProperty);
      }
    }

    public string Formula
    {
      get
      {
        return this._formula;
      }
      private set
      {
        this._formula = value;
        this.OnPropertyChanged(UnConvertedCell.FormulaProperty);
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public UnConvertedCell()
    {
      this._address = string.Empty;
      this._formula = string.Empty;
    }

    public UnConvertedCell(string address, string formula)
    {
      this._address = address;
      this._formula = formula;
    }

    public string GetData()
    {
      // E.g. address "A1" and formula "=B1" give "A1|=B1".
      return string.Format("{0}|{1}", new object[2]
      {
        (object) this.Address,
        (object) this.Formula
      });
    }

    public bool Equals(UnConvertedCell other)
    {
      if (other == null)
        return false;
      // Only the address counts, compared case-insensitively: "a1" equals "A1" whatever their
      // formulas are.
      return string.Compare(this.Address, other.Address, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private void OnPropertyChanged(string propertyName)
    {
      // The delegate is copied first, so an unsubscribe on another thread between the null check
      // and the call cannot make it null.
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler == null)
        return;
      handler((object) this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
