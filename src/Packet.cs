/*
 * Declares two callback delegate types: one with no arguments and one receiving a BSON object.
 */
using Peldaro;
using Kernys.Bson;

public delegate void GeneralDelegate();
public delegate void HandlerDelegate(BSONObject obj);
