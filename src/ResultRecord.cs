/*
 * Serialized result entry with a rank, start and end times, a quantity, member IDs, and a
 * localized title and description, each under a letter key.
 */
using System;
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
using System.ComponentModel;
public sealed class ResultRecord
{
    [StringKey("A")]
    public Int32 Rank;
    [StringKey("C")]
    public Int64 StartTime;
    [StringKey("D")]
    public Int64 EndTime;
    [StringKey("E")]
    public Int32 Quantity;
    [StringKey("F")]
    public Int64[] MemberIds;
    [StringKey("G")]
    public LocalizedStringPhrase Title;
    [StringKey("H")]
    public LocalizedStringPhrase Description;
}
