namespace FMOD
{
    public class VERSION
    {
		/* 
			FMOD version number.  Check this against FMOD::System::getVersion
		*/
        public const int number                         = 0x00042406;

        public const string dll = "fmodex";
    }
}
