/*
 * Turns the free fields of one entity into an XML tree whose nesting follows each field's
 * slash-separated RelName. Build creates the root and hands each field to AddPathToXml, which
 * walks or creates one group element per path segment. GetFFeldXElement produces the leaf element
 * for the final segment.
 */
using Evvovio.Legacy.Arguments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvovio.BusinessModel.Serialization;

public static class FreieFelderXElementBuilder
{
    public static XElement Build(int entityId, IEnumerable<IFreiesFeld> freieFelder)
    {
        ArgumentGuard.ThrowIfNull(freieFelder, nameof(freieFelder));

        // Every level, whether root or FFGruppe, carries one FFelder and one FFGruppen child, and
        // AddPathToXml relies on both existing.
        var root = new XElement("FreieFelder");
        root.Add(new XAttribute("XNr", entityId));

        // FFelder element
        var fFelder = new XElement("FFelder");
        root.Add(fFelder);

        // FFGruppen element
        var fFGruppen = new XElement("FFGruppen");
        root.Add(fFGruppen);

        foreach (var freiesFeld in freieFelder)
        {
            AddPathToXml(root, entityId, freiesFeld);
        }

        return root;
    }

    private static XElement GetFFeldXElement(string name, IFreiesFeld freiesFeld, int entityId)
    {
        var element = new XElement("FFeld");
        element.Add(new XAttribute("Name", name));
        element.Add(new XAttribute("RelName", freiesFeld.RelName ?? string.Empty));
        element.Add(new XAttribute("Wert", freiesFeld.Wert ?? string.Empty));
        // The id attribute name depends on the field's type; any other IFreiesFeld implementation
        // throws NotSupportedException.
        var entityIdAttributeName = freiesFeld switch
        {
            IAktFreiesFeld _  => "ANr",
            IPersonFreiesFeld _ => "NNr",
            _ => throw new NotSupportedException()
        };
        element.Add(new XAttribute(entityIdAttributeName, entityId));
        return element;
    }

    private static void AddPathToXml(XElement parent, int entityId, IFreiesFeld freiesFeld)
    {
        // parse path and add to xml
        var parts = freiesFeld.RelName.Split('/');

        var current = parent;

        // Example: RelName "A/B/C" reuses or creates FFGruppe A under the root, then B inside A,
        // and adds an FFeld named C to B's FFelder. An empty RelName yields one empty segment and
        // lands directly in the root's FFelder.
        for (var i = 0; i < parts.Length; i++)
        {
            if (i == parts.Length - 1)
            {
                // last part add the element to FFelder
                current.Element("FFelder").Add(GetFFeldXElement(parts[i], freiesFeld, entityId));
                break;
            }

            // find FFGruppe
            var found = current.Element("FFGruppen").Elements("FFGruppe")
                .FirstOrDefault(x => x.Attribute("Name")?.Value == parts[i]);

            if (found == null)
            {
                found = new XElement("FFGruppe", new XAttribute("Name", parts[i]));
                found.Add(new XElement("FFelder"));
                found.Add(new XElement("FFGruppen"));
                current.Element("FFGruppen").Add(found);
            }

            current = found;
        }
    }
}
