/*
 * Declares an empty attribute for marking methods; it carries no data.
 */
using System;

public class DebugMethodAttribute : Attribute
{
}
