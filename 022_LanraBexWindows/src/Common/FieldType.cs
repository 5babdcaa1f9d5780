/*
 * Lists twenty field kinds with no explicit values, so each member's number is its declaration
 * position: Byte is 0 and Half_Float is 19. Inserting a member shifts the numbers of every member
 * after it.
 */
using System;

namespace LanraBex.Windows.Common
{
    public enum FieldType
    {
        Byte,
        UShort,
        Short,
        UInt,
        Int,
        ULong,
        Long,
        Float,
        Double,
        String,
        Bool,
        IP,
        MAC,
        Bytes,
        Model,
        ModelString,
        Version,
        Baudrate,
        Divide,
        Half_Float
    }
}
