/*
 * Declares an empty marker attribute with no members and no usage restrictions.
 */
using System;

public class SceneKeyAttribute : Attribute
{
}
