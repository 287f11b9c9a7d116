/*
 * Declares Spike as a unit that uses UnitBase's behaviour unchanged.
 */
using UnityEngine;

public class Spike : UnitBase
{
}
