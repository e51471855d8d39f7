/*
 * Holds blog entries per language, picking the entry for the current language and falling back to
 * "EN" when there is none. One shared instance is loaded lazily from persistent storage under
 * "News", and assigning a new one saves it there.
 */
using Mineria.GUI;

public sealed class BlogInfo {
  [StringKey("A")]
  public string title;
  [StringKey("B")]
  public RecordBundle[] entries;

  [Singleton]
  private static BlogInfo current;

  public BlogInfo() {
  }

  /// <summary>
  /// Empty when there are no entries, or when neither the current language nor "EN" has an entry
  /// with a non-empty Code.
  /// </summary>
  [Singleton] // Dynamic properties
  public string Url {
    get { 
      var a = string.Empty;
      if (entries != null && entries.Length > 0) {
        a = GetUrl(LocalizationLanguage.CurrentLanguage);
        if (string.IsNullOrEmpty(a)) {
          a = GetUrl("EN");
        }
      }
      return a;
    }
  }

  /// <summary>
  /// The newest of the chosen entry's Times, or DateTime.MinValue when there is no entry or it has
  /// no times.
  /// </summary>
  [Singleton]
  public System.DateTime LatestBlog {
    get {
      var a = System.DateTime.MinValue;
      var b = Blog;
      if (b != null && b.Times != null) {
        for (var c = 0; c < b.Times.Length; ++c) {
          if (b.Times[c] > a) {
            a = b.Times[c];
          }
        }
      }
      return a;
    }
  }

  [Singleton]
  public RecordBundle Blog {
    get {
      var a = FindEntry(LocalizationLanguage.CurrentLanguage);
      if (a == null) {
        a = FindEntry("EN");
      }
      return a;
    }
  }

  /// <summary>
  /// Returns the first entry whose Name equals the code, or null when none matches or entries is
  /// null.
  /// </summary>
  private RecordBundle FindEntry(string a) {
    RecordBundle b = null;
    if (entries != null) {
      for (var c = 0; c < entries.Length; ++c) {
        if (entries[c].Name == a) {
          b = entries[c];
          break;
        }
      }
    }
    return b;
  }

  private string GetUrl(string a) {
    var b = string.Empty;
    var c = FindEntry(a);
    if (c != null) {
      b = c.Code;
    }
    return b;
  }

  [Singleton] // Static accessor
  public static BlogInfo Current {
    get {
      if (current == null) {
        current = AppEnvironment.LoadPersistent<BlogInfo>("News");
      }
      return current;
    }
    // A null assignment is ignored, so the stored instance is never replaced by nothing.
    set {
      if (value != null) {
        current = value;
        AppEnvironment.SavePersistent(current, "News");
      }
    }
  }
}
