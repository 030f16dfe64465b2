/*
 * Walks a hex-encoded warehouse packet as a chain of tag-length-value fields and records each
 * matching item's name, head value and checksum in the shared collector through Dico.Add. Every
 * field is read through the Hexadecimal helpers, and a read past the end of the string yields 0
 * instead of throwing, so a short buffer just stops matching tags. Pos is a byte offset into
 * Encrypted, and each record is closed by a 165 byte found by the scan at the end of the loop.
 */
using System.Collections;
using System.Collections.Generic;

namespace Quadaro
{
	internal static class Warehouse
	{
		/// <summary>
		/// Parses warehouse items
		/// </summary>
		/// <param name="Account">Account, character, world name</param>
		/// <param name="Content">Content, packet(s) in HEX value</param>
		/// <param name="Collector">Collector, list taker</param>
		public static int Parse(string Account, string Content, ref Dictionary<string, ArrayList> Collector)
		{
			// The length is a little-endian four-byte value at byte 48, since HexExtract reverses
			// the byte pairs: bytes 10 02 00 00 give 0x210 = 528. It counts its own four bytes,
			// because Encrypted starts at the same offset and Pos begins at 4.
			uint EncryptedLength = Hexadecimal.HexExtract32(Content, 48, 4);
			// If the packet is shorter than 48 plus EncryptedLength bytes, HexSubstring returns
			// "00". Every later read then yields 0, and no item is recorded.
			string Encrypted = Hexadecimal.HexSubstring(Content, 48, EncryptedLength);
			uint Pos = 4;
			// This byte is read from Content, not Encrypted. A value of 255 there means there is
			// nothing to parse.
			uint TypeSaved = Hexadecimal.HexExtract32(Content, Pos, 1);
			if (TypeSaved == 255) {
				return 0;
			}
			// Counts only items newly added to the collector. For a key that is already present,
			// Dico.Add only appends the owner and returns false.
			int Ret = 0;
			while (Pos < EncryptedLength) {
				uint DecryptedLen, FieldLength, Byte1, Byte2, Byte3, Byte4, Byte5, Byte6, Byte7, Byte8, Byte9, Byte10, Byte11, Byte12, Byte13, Byte14, Byte15, Byte16, Pass, Pass2, Pass3, Pass4;
				string Name = "";
				uint Head = 0, Checksum = 0;
				// Each record opens with a length byte followed by that many bytes, and both are
				// skipped as a whole.
				DecryptedLen = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
				Pos += DecryptedLen+1;
				// Each step reads a tag byte, then a length byte, then that many value bytes. Pos
				// += FieldLength+1 passes the length byte and the value, so at Pos 20 with length
				// 3, Pos goes 21 and then 25.
				Byte1 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
				if (Byte1 == 130) {
					Pos+=1; 
					FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
					Pos += FieldLength+1;
				}
				// The checks below expect a fixed sequence of tags. The first tag that does not
				// match drops straight to the end-of-record scan, and the item is not recorded.
				Byte2 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
				if (Byte2 >= 142 && Byte2 <= 159) {
					Pos+=1;
					FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
					Pos += FieldLength+1;
					Byte3 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
					if (Byte3 == 139) {
						Pos+=1; 
						FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
						Pos += FieldLength+1;
						Byte4 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
						if (Byte4 == 131) {
							Pos+=1;
							FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
							Pos += FieldLength+1;
							Byte5 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
							if (Byte5 == 131) {
								Pos+=1;
								FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
								Pos += FieldLength+1;
								Byte6 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
								if (Byte6 >= 183 && Byte6 <= 186) {
									Pos+=1;
									FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
									Pos += FieldLength+1;
									Byte7 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
									if (Byte7 >= 130 && Byte7 <= 131) {
										Pos+=1;
										FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
										Pos += FieldLength+1;
										Byte8 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
										// A 187 tag switches to a variant layout. It adds one
										// skipped field before the next tag and another after it,
										// and it lets 131 stand in for 191 and for 135 at the next
										// two checks.
										if (Byte8 == 187) {
											Pos+=1;
											FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
											Pos += FieldLength+1;
										}
										Byte9 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
										if (Byte9 == 191 || (Byte8 == 187 && Byte9 == 131)) {
											Pos+=1;
											FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
											Pos += FieldLength+1;
											Hexadecimal.HexExtract32(Encrypted, Pos, 1);
											if (Byte8 == 187) {
												Pos+=1;
												FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
												Pos += FieldLength+1;
											}
											Byte10 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
											if (Byte10 == 135 || (Byte8 == 187 && Byte10 == 131)) {
												Pos+=1;
												FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
												Pos += FieldLength+1;
												Byte11 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
												if (Byte11 == 131) {
													Pos+=1;
													FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
													Pos += FieldLength+1;
													Byte12 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
													if (Byte12 == 131) {
														Pos+=1;
														FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
														Pos += FieldLength+1;
														Byte13 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
														if (Byte13 >= 130 && Byte13 <= 131) {
															Pos+=1;
															FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
															Pos += FieldLength+1;
															Byte14 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
															if (Byte14 == 131) {
																Pos+=1;
																FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																Pos += FieldLength+1;
																Byte15 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																if (Byte15 >= 130 && Byte15 <= 144) {
																	Pos+=1;
																	FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																	Pos += FieldLength+1;
																	Byte16 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																	if (Byte16 == 144 || Byte16 == 140) {
																		Pos += 1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos += FieldLength+1;
																		Hexadecimal.HexExtract32(Encrypted, Pos, 1);Pos+=1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos += FieldLength+1;
																	}
																	// Head follows a 160 or 138 tag directly; after any
																	// other tag it comes after one more skipped field
																	// and an unchecked tag byte. Its first four value
																	// bytes are read little-endian, while Pos advances
																	// by the whole field length.
																	Pass = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																	if (Pass == 160 || Pass == 138) {
																		Pos += 1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos+=1;
																		Head = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Encrypted, Pos, 4), 0, 4);
																		Pos += FieldLength;
																	} else {
																		Pos += 1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos += FieldLength+1;
																		Pass = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos+=1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		Pos+=1;
																		Head = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Encrypted, Pos, 4), 0, 4);
																		Pos += FieldLength;
																	}
																	Pass2 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																	if (Pass2 >= 131 && Pass2 <= 132) {
																		Pos+=1;
																		FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);Pos+=1;
																		// The checksum is three bytes taken four bytes into
																		// the field, padded with a zero byte and read
																		// little-endian, so AA BB CC becomes 0x00CCBBAA.
																		Checksum = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Encrypted, Pos+4, 3)+"00", 0, 4);
																		Pos += FieldLength;
																		Pass3 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		if (Pass3 == 131) {
																			Pos += 1;
																			FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																			Pos += FieldLength+1;
																		}
																		Pass4 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																		if (Pass4 == 130 || Pass4 == 134) {
																			Pos += 1;
																			FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																			// A value of three bytes or fewer is treated as a
																			// prefix field and skipped. The length that follows
																			// the next tag is then used for the name instead.
																			if (FieldLength <= 3) {
																				Pos += FieldLength+1;
																				Pass4 = Hexadecimal.HexExtract32(Encrypted, Pos, 1);Pos += 1;
																				FieldLength = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
																			}
																			Pos += 1;
																			// The name skips three leading value bytes and stops
																			// at the first zero byte. A length under 3 wraps the
																			// uint, so HexSubstring sees a negative length and
																			// returns "00". The name is then empty, and Dico.Add
																			// rejects it.
																			Name = Hexadecimal.HexToASCII(Hexadecimal.HexSubstring(Encrypted, Pos+3, FieldLength-3));
																			Pos += FieldLength;
																			// Exclude.Item returns true for names to drop. The
																			// "(WH)" prefix lets a warehouse copy appear as a
																			// separate owner of the same item.
																			if (!Exclude.Item(Name) && Dico.Add(ref Collector, "(WH)" + Account, Name, Head, Checksum)) {
																				Ret++;
																			}
																		}
																	}
																	//Head : "8aXXXX" :: "a0XXXX" > ("XXXX00")
																	//Checksum (NEW) : ("8a"/"131"=<Stuffs>) + ("83"/"131"=<Stuffs>) + ("82"/"130"=<Stuffs>) + "8604" + "2nd Checksum" / "8604" + "2nd Checksum"
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// Scans to the end of the record: 255 is a one-byte filler, 165 closes the record,
				// and any other byte is taken as a tag whose length-prefixed value is skipped.
				// Each pass moves Pos forward by at least one, so both loops end even on the zeros
				// read past the buffer.
				do {
					uint EndSep = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
					if (EndSep == 255) {
						Pos+=1; 
						// In a do-while, continue jumps to the condition, so the scan still stops
						// at EncryptedLength.
						continue;
					}
					else if (EndSep == 165) {
						Pos+=1;
						break;
					} else {
						Pos+=1;
						uint Increase = Hexadecimal.HexExtract32(Encrypted, Pos, 1);
						Pos += Increase+1;
					}
				} while (Pos < EncryptedLength);
			}
			return Ret;
		}
	}
}
