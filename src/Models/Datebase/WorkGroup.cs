/*
 * Database entity for a sortable work group that can be switched off and owns a list of work
 * categories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace IxneNia.Models.Datebase;

public class WorkGroup
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; }
    public int SortOrder { get; set; } = 0;
    public bool IsActive { get; set; } = true;

    public List<WorkCategory> Categories { get; set; } = new();

    /// <summary>
    /// This count is not stored in the database. It is summed from the categories on each read and
    /// is zero if the list is null.
    /// </summary>
    [NotMapped]
    public int ItemsCount => Categories?.Sum(c => c.ItemsCount) ?? 0;

    public override string ToString() => Name;
}
