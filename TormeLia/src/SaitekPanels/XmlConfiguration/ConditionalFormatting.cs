/*
 * Node of a tree holding an RPN string, its parent, and true and false branches.
 */
using System;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    public class ConditionalFormatting
    {
        public String innerRpn;
        public ConditionalFormatting parent;
        public ConditionalFormatting isTrue;
        public ConditionalFormatting isFalse;
    }
}
