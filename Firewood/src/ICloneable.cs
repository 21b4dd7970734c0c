/*
 * Declares the Clone contract that Animation, Particle and GuidClass implement, shadowing
 * System.ICloneable inside this namespace.
 */
using System;
using System.Xml.Serialization;

namespace Firewood
{
    public interface ICloneable
    {
        object Clone();
    }
}
