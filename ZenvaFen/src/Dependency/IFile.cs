/*
 * The minimal record of a file: its numeric id, name and creation time.
 */
using System;

namespace ZenvaFen.Dependency
{
    public interface IFile
    {
        long Id { get; set; }
        string Name { get; set; }
        DateTime CreatedOn { get; set; }
    }
}
