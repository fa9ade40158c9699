namespace Broadcast.AddIn.Controls;

/// <summary>
/// Defines an Excel item in which both the key and the description are stored as
/// <see cref="System.String"/>.
/// </summary>
public class Item
{
  /// <summary>
  /// Nullable backing fields; every constructor assigns a non-null value, so the getters'
  /// null-forgiving operator holds unless a caller sets null later.
  /// </summary>
  private string? _key;
  public const string KeyPropertyName = nameof(Key);
  public const string DescriptionPropertyName = nameof(Description);

  /// <summary>
  /// Sets or gets the item key.
  /// </summary>
  public string Key
  {
    // The setter stores null as given, unlike the two-argument constructor, so this may still
    // return null.
    get { return this._key!; }
    set { this._key = value; }
  }

  /// <summary>
  /// Sets or gets the item description.
  /// </summary>
  public string Description
  {
    get { return this._description!; }
    set { this._description = value; }
  }

  private string? _description;

  /// <summary>
  /// Creates a new eimpty <see cref="Item"/> instance.
  /// </summary>
  public Item()
  {
    this.Key = string.Empty;
    this.Description = string.Empty;
  }

  /// <summary>
  /// Creates a new <see cref="Item"/> instance with a custom key and description.
  /// </summary>
  /// <param name="key">The item key to initialize.</param>
  /// <param name="description">The item description to inizialize.</param>
  public Item(string key,
              string description)
  {
    // Null arguments become empty strings, so a list built from these items never shows null text.
    this.Key = key ?? string.Empty;
    this.Description = description ?? string.Empty;
  }

  /// <summary>
  /// Returns the item key.
  /// </summary>
  /// <returns>
  /// Item key.
  /// </returns>
  public override string ToString() => Key;
}
