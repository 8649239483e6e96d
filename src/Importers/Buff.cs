/*
 * Declares an empty internal class with no members or behaviour.
 */
using Microsoft.Data.SqlClient;

namespace XmlTool.Importers;

internal class Buff
{
}
