/*
 * Base for imported property values, holding their complete text in Full.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public class BaseImportedProperty
    {
        public String Full { get; set; }
    }
}
