using System.Runtime.InteropServices;

[assembly: Guid("9b8a89d5-0239-4098-aff1-d59c4d1ece5d")]
