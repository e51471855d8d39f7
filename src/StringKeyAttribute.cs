/*
 * Attribute that stores a string key on any target and returns it unchanged through GetValue.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
public sealed class StringKeyAttribute : Attribute {
  private string value;
  public StringKeyAttribute(string a) {
    value = a;
  }
  public string GetValue() {
    return value;
  }
}
