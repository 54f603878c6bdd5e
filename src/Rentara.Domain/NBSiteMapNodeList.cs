/*
 * Turns a flat list of site map nodes into a tree: Convert picks the root and then attaches each
 * node under the node whose PageId equals its ParentId, recursing from the root down.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.Serialization;

namespace Rentara.Domain
{
    public class NBSiteMapNodeList : List<NBSiteMapNode>
    {
        private NBSiteMapNode m_rootNode;
        public NBSiteMapNode RootNode
        {
            get
            {
                return m_rootNode;
            }
        }
        private void AddChildren(NBSiteMapNode rootNode)
        {
            foreach (NBSiteMapNode item in this)
            {
                if (rootNode.PageId == item.ParentId)
                {
                    rootNode.ChildNodes.Add(item);
                    AddChildren(item);
                }
            }
        }

        private Boolean HasParent(NBSiteMapNode testNode)
        {
            foreach (NBSiteMapNode item in this)
            {
                if (testNode.ParentId == item.PageId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The root is the first node whose ParentId matches no node's PageId; an empty list gives
        /// null.
        /// </summary>
        public NBSiteMapNode FindRootNode()
        {
            foreach (NBSiteMapNode item in this)
            {
                if (!HasParent(item))
                    return item;
            }
            return null;
        }

        public NBSiteMapNodeList Convert()
        {
            // RootNode stays null until Convert runs; Convert returns this same list, not a copy.
            this.m_rootNode = FindRootNode();
            AddChildren(RootNode);
            return this;
        }
    }
}
