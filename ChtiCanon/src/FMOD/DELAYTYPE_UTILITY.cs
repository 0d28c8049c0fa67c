namespace FMOD
{
    // These macros assume two integers for high and low parts of the 64bit integer, and assumes hi and lo names.
    
	public class DELAYTYPE_UTILITY
	{
		/// <summary>
		/// A carry shows as unsigned wraparound: 0xFFFFFFFF plus 1 gives a smaller low word, so hi1
		/// gains 1.
		/// </summary>
		private void FMOD_64BIT_ADD(ref uint hi1, ref uint lo1, uint hi2, uint lo2) { hi1 += (hi2 + (((lo1 + lo2) < lo1) ? 1U : 0U)); lo1 += lo2; }
		private void FMOD_64BIT_SUB(ref uint hi1, ref uint lo1, uint hi2, uint lo2) { hi1 -= (hi2 + (((lo1 - lo2) > lo1) ? 1U : 0U)); lo1 -= lo2; }
	}
}
