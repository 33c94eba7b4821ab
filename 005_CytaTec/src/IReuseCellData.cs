/*
 * Requires implementers to expose a readable and writable integer Index.
 */
using System;

public interface IReuseCellData
{
    int Index
    {
        get;
        set;
    }
}
