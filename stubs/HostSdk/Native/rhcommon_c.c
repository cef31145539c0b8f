/* Stand-in for the host application's native core: the one function that the plug-in imports
   from it by name. It asks the plug-in's signed distance callback for the distance at the
   corners of a unit cube around the origin and returns the smallest. */
typedef double (*signed_distance_proc)(unsigned int serial_number, double x, double y, double z);

double RHC_SignedDistancePrototype(unsigned int serial_number, signed_distance_proc callback)
{
  double best = 1e308;
  for (int i = 0; i < 8; i++)
  {
    double d = callback(serial_number, (i & 1) ? 0.5 : -0.5, (i & 2) ? 0.5 : -0.5, (i & 4) ? 0.5 : -0.5);
    if (d < best) best = d;
  }
  return best;
}
