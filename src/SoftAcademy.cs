/*
 * Academy subclass that adds nothing to the ML-Agents Academy it extends.
 */
using UnityEngine;
using MLAgents;

public class SoftAcademy : Academy
{
}
