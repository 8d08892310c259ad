/*
 * Groups a driver's name, its install info and the device nodes found for it.
 */
using System.Collections.Generic;
using CalmeRel.Models;

namespace CalmeRel.Drivers;

public class Driver
{
    public string Name { get; set; }

    public IDriverInfo Info { get; set; }

    public List<DriverNode> Nodes { get; set; }
}
