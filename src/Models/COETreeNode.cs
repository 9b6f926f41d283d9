/*
 * Wraps one client, construction object or estimate as a tree node, so the three kinds can share
 * one hierarchy. Each constructor sets the node kind, the matching reference and a display title,
 * and leaves the other two references null.
 */
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using System;
using System.Collections.ObjectModel;

namespace IxneNia.Models
{
    public class COETreeNode
    {
        public COENodeType Type { get; }
        public string Title { get; }

        /// <summary>
        /// Starts empty and is filled by callers; being observable, it raises change notifications
        /// as children are added or removed.
        /// </summary>
        public ObservableCollection<COETreeNode> Children { get; } = new();

        public Client? Client { get; }
        public ConstructionObject? Object { get; }
        public Estimate? Estimate { get; }

        public COETreeNode(Client c)
        {
            Type = COENodeType.Client;
            Client = c;
            // The title is the last name, a space and the first name, with no trimming when either
            // part is empty.
            Title = c.LastName + " " + c.FirstName;
        }

        public COETreeNode(ConstructionObject o)
        {
            Type = COENodeType.Object;
            Object = o;
            Title = o.Name;
        }

        public COETreeNode(Estimate e)
        {
            Type = COENodeType.Estimate;
            Estimate = e;
            // The title embeds the estimate Id in its default text form, for example "Смета #"
            // followed by the full Guid.
            Title = $"Смета #{e.Id}";
        }
    }

}
