/*
 * Turns a chart's items source into a tree of TreeItem nodes. Each node carries a display name, a
 * numeric value read through the binding path, and the source records beneath it.
 * ParseDataToHierarchical takes one of three routes: the groups of a grouped ICollectionView,
 * nested child collections reached through childItemsPath, or flat records sorted level by level
 * on the comma-separated bindingName fields. The recursive parsers share no state. Slice and Shift
 * copy a path list and pop its head, so each level uses one name without changing the list that
 * sibling records still read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace C1.Chart
{
    internal class HierarchicalUtils
    {
        public static List<TreeItem> ParseDataToHierarchical(object itemsSource, string binding, string bindingName, string childItemsPath)
        {
            List<TreeItem> items = new List<TreeItem>();
            // A null or empty bindingName gives an empty list. On the flat route that produces no
            // items at all; on the child-path route nodes simply get no Name.
            var bindingNames = string.IsNullOrEmpty(bindingName) ? new List<string>() : bindingName.Split(',').ToList();
            var cv = itemsSource as ICollectionView;
            // A grouped view takes precedence. bindingName and childItemsPath are then ignored,
            // and node names come from the group names.
            if (cv != null && cv.Groups != null && cv.Groups.Count > 0)
            {
                // Use Group in CollectionView if it exist.
                return ParseGroupCV(cv, binding);
            }

            if (!string.IsNullOrEmpty(childItemsPath))
            {
                // Several comma-separated child paths are used one per depth. For example,
                // "Regions,Cities" reads Regions on the top records and Cities on their children.
                var childItemsPathes = childItemsPath.Split(',').ToList();
                items = ParseItems(itemsSource, binding, bindingNames, childItemsPathes);
            }
            else
            {
                items = ParseFlatItems(itemsSource, binding, bindingNames);
            }

            return items;
        }

        /// <summary>
        /// Builds one root node per top-level group of the view, recursing through ParseGroup for
        /// nested groups.
        /// </summary>
        public static List<TreeItem> ParseGroupCV(ICollectionView view, string binding)
        {
            var items = new List<TreeItem>();

            var groups = view.Groups;
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i] as CollectionViewGroup;
                items.Add(ParseGroup(group, binding));
            }

            return items;
        }

        /// <summary>
        /// Builds a node named after the group. If the group holds subgroups, they become child
        /// nodes and their source records are pooled into this node's OriginalFlatItems; otherwise
        /// the group's first record alone supplies Value.
        /// </summary>
        public static TreeItem ParseGroup(CollectionViewGroup group, string binding)
        {
            TreeItem item = new TreeItem { Name = group.Name?.ToString() };
            if (group.Items.Count > 0 && group.Items[0] is CollectionViewGroup)
            {
                foreach (var subItem in group.Items)
                {
                    var subGroup = subItem as CollectionViewGroup;

                    // A subgroup with a null name is not turned into a child. Its first leaf
                    // record supplies this node's Value, and when there are several such subgroups
                    // the last one processed wins.
                    if (subGroup != null && subGroup.Name == null)
                    {
                        object value = ParseGroupWithNullableName(subGroup, binding);
                        item.Value = GetValidDouble(value, binding);
                        item.OriginalFlatItems.Add(value);
                    }
                    else
                    {
                        TreeItem subTreeItem = ParseGroup(subGroup, binding);
                        item.Items.Add(subTreeItem);

                        item.OriginalFlatItems.AddRange(subTreeItem.OriginalFlatItems);
                    }
                }
            }
            else
            {
                // Only the first record of a bottom-level group feeds Value and OriginalFlatItems;
                // further records in that group are not read.
                object value = group.Items[0];
                item.Value = GetValidDouble(value, binding);
                item.OriginalFlatItems.Add(value);
            }

            return item;
        }

        // Name is `null`
        // bottom level: flat
        // upper level: nested
        static object ParseGroupWithNullableName(CollectionViewGroup group, string binding)
        {
            // Follows the first entry down through nested unnamed groups until it reaches a
            // bottom-level group, then returns that group's first record.
            if (group.IsBottomLevel)
            {
                // Name is null group, Group.Items contains only one object.
                return group.Items[0];
            }
            else
            {
                return ParseGroupWithNullableName(group.Items[0] as CollectionViewGroup, binding);
            }
        }

        /// <summary>
        /// Folds each record into the shared list in source order. Records with equal names at an
        /// upper level therefore merge into one node, and the first such record decides that node's
        /// Value.
        /// </summary>
        public static List<TreeItem> ParseFlatItems(object itemsSource, string binding, List<string> bindingName)
        {
            var items = new List<TreeItem>();
            var items_source = itemsSource as IEnumerable;
            if (items_source != null)
            {
                foreach (var item in items_source)
                {
                    ParseFlatItem(items, item, binding, bindingName);
                }
            }

            return items;
        }

        /// <summary>
        /// Parses each element into its own node with no merging by name. When a parent is given,
        /// it is stored on every new node so the tree can be walked upward.
        /// </summary>
        static List<TreeItem> ParseItems(object itemsSource, string binding, List<string> bindingName,
            List<string> childItemsPath, TreeItem parentItem = null)
        {
            var items = new List<TreeItem>();
            var items_source = itemsSource as IEnumerable;
            if (items_source != null)
            {
                foreach (var item in items_source)
                {
                    var newItem = ParseItem(item, binding, bindingName, childItemsPath);
                    if (parentItem != null)
                    {
                        newItem.ParentItem = parentItem;
                    }

                    items.Add(newItem);
                }
            }

            return items;
        }

        private static TreeItem ParseItem(object item, string binding, List<string> bindingName,
            List<string> childItemsPath)
        {
            TreeItem rootItem = new TreeItem { OriginalItem = item };
            List<string> childTmpList;
            string childPathName = string.Empty;
            childPathName = childItemsPath.First();
            // With several child paths, the head is used here and the rest is passed down. With a
            // single path, the same property is read at every depth, so recursion continues as
            // long as children exist.
            if (childItemsPath.Count > 1)
            {
                childTmpList = Slice(childItemsPath);
                childPathName = Shift(childTmpList);
            }
            else
            {
                childTmpList = childItemsPath;
                childPathName = childItemsPath.First();
            }

            // Names follow the same pattern: the first of several is used at this level and the
            // rest is passed down, while a single remaining name is reused at all deeper levels.
            if (bindingName.Count > 1)
            {
                List<string> tmpList = Slice(bindingName);
                string name = Shift(tmpList);
                rootItem.NameField = name;

                rootItem.Name = DataUtils.GetValue(item, name) as string;
                var sub = DataUtils.GetValue(item, childPathName);
                if (tmpList.Count == 0)
                {
                    //bi only contain one value, this is final node
                    rootItem.Value = GetValidDouble(item, binding);
                }
                else if (sub != null && sub is IEnumerable)
                {
                    IEnumerable sourceList = sub as IEnumerable;
                    // An empty child collection makes this record a leaf. Only leaves receive a
                    // Value; nodes with children keep the default 0.
                    if (sourceList.GetEnumerator().MoveNext())
                    {
                        rootItem.Items = ParseItems(sub as IEnumerable, binding, tmpList, childTmpList, rootItem);
                    }
                    else
                    {
                        //childItemsPath is empty
                        rootItem.Value = GetValidDouble(item, binding);
                    }
                }
                else
                {
                    rootItem.Value = GetValidDouble(item, binding);
                }
            }
            else
            {
                if (bindingName.Count > 0)
                {
                    rootItem.NameField = bindingName.First();
                    rootItem.Name = DataUtils.GetValue(item, rootItem.NameField) as string;
                }

                // If the child path yields null or a non-enumerable value, the record becomes a
                // leaf.
                IEnumerable values = DataUtils.GetValue(item, childPathName) as IEnumerable;
                if (values != null && values.GetEnumerator().MoveNext())
                    rootItem.Items = ParseItems(values, binding, bindingName, childTmpList);
                else
                    rootItem.Value = GetValidDouble(item, binding);

                // ParseItems is called above without a parent, so the parent links are set here
                // afterwards.
                foreach (TreeItem tmpItem in rootItem.Items)
                {
                    tmpItem.ParentItem = rootItem;
                }
            }

            return rootItem;
        }

        /// <summary>
        /// Places one flat record into the tree level by level. For example, with bindingName
        /// "Category,Sub" and binding "Sales", records {A,x,5} and {A,y,3} produce one node A with
        /// Value 5 taken from the first record. A has children x=5 and y=3, and its
        /// OriginalFlatItems holds both records.
        /// </summary>
        static void ParseFlatItem(List<TreeItem> items, object item, string binding, List<string> bindingName)
        {
            //The father item is not to change
            List<string> tmpList = Slice(bindingName);
            // An exhausted name list ends the recursion.
            if (tmpList.Count == 0) return;
            // Field names are trimmed on this route, so "Category, Sub" works as well.
            string name = Shift(tmpList).Trim();
            string itemName = DataUtils.GetValue(item, name)?.ToString();
            // A record whose field at this level reads as null is dropped from this level and from
            // every level below it.
            if (itemName == null) return;
            TreeItem rootItem;
            // The last level is never merged: each record adds its own leaf, even if a leaf with
            // that name already exists.
            if (tmpList.Count == 0)
            {
                //the final value
                rootItem = new TreeItem()
                {
                    Name = itemName,
                    NameField = name,
                    Value = GetValidDouble(item, binding)
                };
                items.Add(rootItem);
                rootItem.OriginalFlatItems.Add(item);
            }
            else
            {
                // Upper levels reuse an existing node with the same name instead of adding a new
                // one.
                var excludeNullItems = items.Where(bi => bi.Name.Equals(itemName));
                if (excludeNullItems.Any())
                {
                    rootItem = excludeNullItems.First();
                }
                else
                {
                    //the sub level
                    rootItem = new TreeItem()
                    {
                        Name = itemName,
                        NameField = name,
                        Value = GetValidDouble(item, binding)
                    };
                    items.Add(rootItem);
                }

                rootItem.OriginalFlatItems.Add(item);
                // Passes the shortened copy down, so the next level reads the next field name.
                ParseFlatItem(rootItem.Items, item, binding, tmpList);
            }
        }

        #region Help method

        /// <summary>
        /// Copies the list so that Shift can consume it without changing the caller's list, which
        /// sibling records reuse.
        /// </summary>
        static List<string> Slice(List<string> source)
        {
            List<string> target = new List<string>();
            source.ForEach(item => { target.Add(item); });
            return target;
        }

        /// <summary>
        /// Removes and returns the head; the list must be non-empty, since First throws otherwise.
        /// </summary>
        static string Shift(List<string> list)
        {
            string target = list.First();
            list.RemoveAt(0);
            return target;
        }

        /// <summary>
        /// Reads the numeric value through the property path. An empty path, or a value that
        /// DataUtils.IsValid rejects, gives 0, so a node always ends up with a number.
        /// </summary>
        static double GetValidDouble(object obj, string property)
        {
            if (string.IsNullOrEmpty(property)) return 0;
            var valueObj = DataUtils.GetValue(obj, property);
            double value = DataUtils.ToDouble(valueObj);
            return DataUtils.IsValid(value) ? value : 0;
        }
        #endregion
    }
}
