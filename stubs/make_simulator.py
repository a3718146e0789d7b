#!/usr/bin/env python3
# Stand-in for the flight simulator installation that EditVoicepack edits.
#
# Usage: python3 stubs/make_simulator.py <fs-folder> <mono-registry-folder>
#
# Creates (or overwrites) in <fs-folder>:
#   SOUND/evpstandin_big.gvp  a small voicepack in the layout GvpHandler
#                             (EditVoicepackData/src/GvpHandler.cs) reads and writes:
#                             10 voices, a few identifiers of each kind, one phrase and one
#                             MS-ADPCM sound (a short tone) per voice and variation.
#   Sound                     a link to SOUND (the program uses both spellings).
#   Aircraft/Airlines.cfg     one airline name per line.
#   Aircraft/<name>/aircraft.cfg  three aircraft with several [fltsim.N] variations, using the
#                             keys ViewMissingEntry.cs reads.
# and in <mono-registry-folder> the value HKLM\SOFTWARE\Microsoft\Microsoft Games\
# Flight Simulator\9.0 "EXE Path" pointing at <fs-folder>, in Mono's registry layout, so that
# MainForm.FSDirectory finds the folder when the program runs with
# MONO_REGISTRY_PATH=<mono-registry-folder> (and MONO_IOMAP=all).
#
# Nothing in here is real simulator data: the identifiers, phrases, aircraft and airlines are
# made up for testing, and every sound is a generated sine tone. The output is the same bytes
# on every run.

import math
import os
import struct
import sys
from xml.sax.saxutils import escape

GVP_NAME = "evpstandin_big.gvp"
VOICE_COUNT = 10
SAMPLE_RATE = 11025
SOUND_SAMPLES = 2500		# about 0.23 s, five ADPCM blocks
SAMPLES_PER_BLOCK = 500
BLOCK_ALIGN = 256		# 7 header bytes + 498 nibbles
ADPCM_COEFS = [(256, 0), (512, -256), (0, 0), (192, 64), (240, 0), (460, -208), (392, -232)]
ADAPTATION = [230, 230, 230, 230, 307, 409, 512, 614, 768, 614, 512, 409, 307, 230, 230, 230]
CATEGORY_TEXT = "Stand-in voicepack: categories are not modelled"

# Identifier text -> phrases of its variations (the same phrase for every voice). Airline and
# agent phrases upper-cased equal the identifier name, and all are in title case, as the
# validators expect of modifications.
IDENTIFIERS = [
	("AIRLINE SPEEDBIRD", ["Speedbird", "Speedbird"]),
	("AIRLINE AMERICAN", ["American"]),
	("AIRLINE LUFTHANSA", ["Lufthansa"]),
	("AIRLINE UNITED", ["United"]),
	("AIRPORT EGLL", ["Heathrow", "London Heathrow"]),
	("AIRPORT KJFK", ["Kennedy"]),
	("AIRPORT EDDF", ["Frankfurt"]),
	("AGENT_NAME HEATHROW", ["Heathrow"]),
	("AGENT_NAME KENNEDY", ["Kennedy"]),
	("AGENT_NAME FRANKFURT", ["Frankfurt"]),
	("ATC_NAME BOEING", ["Boeing"]),
	("ATC_NAME AIRBUS", ["Airbus"]),
	("ATC_NAME CESSNA", ["Cessna"]),
	("AC_MODEL B737", ["737", "Seven Thirty Seven"]),
	("AC_MODEL B747", ["747"]),
	("AC_MODEL A320", ["A320"]),
	("AC_MODEL C172", ["Skyhawk"]),
	("HEAVY", ["Heavy"]),
	("NUMBER 0", ["Zero"]),
	("NUMBER 1", ["One"]),
	("NUMBER 2", ["Two"]),
	("NUMBER 3", ["Three"]),
	("NUMBER 4", ["Four"]),
	("NUMBER 5", ["Five"]),
	("NUMBER 6", ["Six"]),
	("NUMBER 7", ["Seven"]),
	("NUMBER 8", ["Eight"]),
	("NUMBER 9", ["Nine"]),
]

AIRLINES_CFG = ["AMERICAN", "LUFTHANSA", "SPEEDBIRD", "UNITED"]

# Folder -> ([General] atc_type, atc_model, list of fltsim variations). A variation is a list of
# (key, value); a key left out is absent from the file.
AIRCRAFT = [
	("evp_b737", "BOEING", "B737", [
		[("title", "Stand-in 737 Speedbird"), ("atc_id", "GEVPA"), ("atc_airline", "SPEEDBIRD"),
			("atc_flight_number", "1234"), ("atc_heavy", "0"), ("ui_manufacturer", "Boeing"),
			("ui_type", "737-400"), ("ui_variation", "Speedbird")],
		[("title", "Stand-in 737 American"), ("atc_id", "N737EV"), ("atc_airline", "AMERICAN"),
			("atc_flight_number", "77"), ("atc_heavy", "0"), ("ui_manufacturer", "Boeing"),
			("ui_type", "737-800"), ("ui_variation", "American")],
		[("title", "Stand-in 737 Bluegull"), ("atc_id", "OYEVP"), ("atc_airline", "BLUEGULL"),
			("atc_flight_number", "815"), ("atc_heavy", "0"), ("ui_manufacturer", "Boeing"),
			("ui_type", "737-700"), ("ui_variation", "Bluegull")],
		[("title", "Stand-in 737 Speed Bird"), ("atc_id", "GEVPD"), ("atc_airline", "SPEED BIRD"),
			("atc_flight_number", "2040"), ("atc_heavy", "0"), ("ui_manufacturer", "Boeing"),
			("ui_type", "737-400"), ("ui_variation", "Speed Bird")],
	]),
	("evp_a340", "AIRBUS", "A340", [
		[("title", "Stand-in A340 Speedbird"), ("atc_id", "GEVPB"), ("atc_airline", "SPEEDBIRD"),
			("atc_flight_number", "9"), ("atc_heavy", "1"), ("ui_manufacturer", "Airbus"),
			("ui_type", "A340-300"), ("ui_variation", "Speedbird")],
		[("title", "Stand-in A340 Lufthansa"), ("atc_id", "DEVPC"), ("atc_airline", "LUFTHANSA"),
			("atc_flight_number", "400"), ("atc_heavy", "1"), ("ui_manufacturer", "Airbus"),
			("ui_type", "A340-300"), ("ui_variation", "Lufthansa")],
		[("title", "Stand-in A340 Northstar"), ("atc_id", "LXEVP"), ("atc_airline", "NORTHSTAR"),
			("atc_flight_number", "12a"), ("atc_heavy", "1"), ("ui_manufacturer", "Airbus"),
			("ui_type", "A340-300F"), ("ui_variation", "Northstar Cargo")],
	]),
	("evp_dash8", "DEHAVILLAND", "DH8D", [
		[("title", "Stand-in Dash 8 Alpenair"), ("atc_id", "HBEVP"), ("atc_airline", "ALPENAIR"),
			("atc_flight_number", "3150"), ("atc_heavy", "0"), ("ui_manufacturer", "De Havilland"),
			("ui_type", "Dash 8-400"), ("ui_variation", "Alpenair")],
		[("title", "Stand-in Dash 8 United"), ("atc_id", "N408EV"), ("atc_airline", "UNITED"),
			("atc_flight_number", "5"), ("atc_heavy", "0"), ("ui_manufacturer", "De Havilland"),
			("ui_type", "Dash 8-400"), ("ui_variation", "United Express")],
		[("title", "Stand-in Dash 8 Private"), ("atc_id", "N8EVP"), ("ui_manufacturer", "De Havilland"),
			("ui_type", "Dash 8-400"), ("ui_variation", "Private")],
	]),
]


def to_int16(value):
	value &= 0xFFFF
	return value - 0x10000 if value >= 0x8000 else value


def trunc_div(a, b):
	# Integer division truncating toward zero, as C# int division does.
	q = abs(a) // b
	return q if a >= 0 else -q


def tone(frequency):
	# A sine tone with 10 ms fades at both ends.
	fade = SAMPLE_RATE // 100
	samples = []
	for n in range(SOUND_SAMPLES):
		envelope = min(1.0, n / fade, (SOUND_SAMPLES - 1 - n) / fade)
		samples.append(int(round(9000.0 * envelope * math.sin(2.0 * math.pi * frequency * n / SAMPLE_RATE))))
	return samples


def choose_predictor(block):
	# The coefficient pair with the smallest prediction error on the (unquantized) block.
	best = 0
	best_cost = None
	for index, (c1, c2) in enumerate(ADPCM_COEFS):
		cost = 0
		for n in range(2, len(block)):
			error = block[n] - trunc_div(block[n - 1] * c1 + block[n - 2] * c2, 256)
			cost += error * error
		if best_cost is None or cost < best_cost:
			best, best_cost = index, cost
	return best


def encode_adpcm(samples):
	# Mono MS-ADPCM, 500 samples in 256-byte blocks. Each block header is predictor, delta,
	# sample 1 (the later one) and sample 2 (the earlier one); nibbles high first. The encoder
	# tracks the decoded values so that WaveFile.ReadDataChunk reproduces them exactly.
	block_count = (len(samples) + SAMPLES_PER_BLOCK - 1) // SAMPLES_PER_BLOCK
	padded = samples + [0] * (block_count * SAMPLES_PER_BLOCK - len(samples))
	out = bytearray()
	delta = 16
	for b in range(block_count):
		block = padded[b * SAMPLES_PER_BLOCK:(b + 1) * SAMPLES_PER_BLOCK]
		predictor = choose_predictor(block)
		c1, c2 = ADPCM_COEFS[predictor]
		samp2, samp1 = block[0], block[1]
		out += struct.pack("<Bhhh", predictor, delta, samp1, samp2)
		high = None
		for sample in block[2:]:
			predicted = trunc_div(samp1 * c1 + samp2 * c2, 256)
			code = (2 * (sample - predicted) + delta) // (2 * delta)
			code = max(-8, min(7, code))
			result = max(-32768, min(32767, predicted + delta * code))
			if high is None:
				high = code & 0xF
			else:
				out.append((high << 4) | (code & 0xF))
				high = None
			delta = to_int16(delta * ADAPTATION[code & 0xF] // 256)
			if delta < 16:
				delta = 16
			samp2, samp1 = samp1, result
	return bytes(out)


def riff_wave(samples):
	# RIFF/WAVE with fmt (tag 2, 50 bytes with the coefficient table), fact and data chunks, in
	# the order WaveFile.LoadFromStream requires.
	data = encode_adpcm(samples)
	fmt = struct.pack("<HHIIHHHHH", 2, 1, SAMPLE_RATE, SAMPLE_RATE * BLOCK_ALIGN // SAMPLES_PER_BLOCK,
		BLOCK_ALIGN, 4, 32, SAMPLES_PER_BLOCK, len(ADPCM_COEFS))
	for c1, c2 in ADPCM_COEFS:
		fmt += struct.pack("<hh", c1, c2)
	body = b"WAVE"
	body += b"fmt " + struct.pack("<I", len(fmt)) + fmt
	body += b"fact" + struct.pack("<II", 4, len(samples))
	body += b"data" + struct.pack("<I", len(data)) + data
	return b"RIFF" + struct.pack("<I", len(body)) + body


def utf16z(text):
	return (text + "\0").encode("utf-16-le")


def make_gvp(path):
	voices = ["Voice %d" % v for v in range(VOICE_COUNT)]
	# Ids below 1024; GvpIdentifierCollection.Add gives new identifiers 1024 and up.
	identifiers = [(16 + i, text, phrases) for i, (text, phrases) in enumerate(IDENTIFIERS)]
	entries = []
	for ident_id, text, phrases in identifiers:
		for variation, phrase in enumerate(phrases):
			entries.append(((ident_id << 4) | variation, phrase))
	entries.sort()

	header = bytearray(100)
	voice_block = b"".join(utf16z(name) for name in voices)
	voice_offset = len(header)

	# The tables come before the wave files, which end the file: an update cuts the file back to
	# the end of the wave data and appends its own tables after it, followed by a copy of this
	# original header, which GvpHandler finds again by its "GVP " tag.
	phrase_offset = voice_offset + len(voice_block)
	phrase_block = bytearray()
	phrase_offsets = {"": 0}
	for key, phrase in entries:
		if phrase not in phrase_offsets:
			phrase_offsets[phrase] = phrase_offset + len(phrase_block)
			phrase_block += utf16z(phrase)
	identifier_offset = phrase_offset + len(phrase_block)
	identifier_block = bytearray()
	for ident_id, text, phrases in sorted(identifiers, key=lambda i: i[1].lower()):
		identifier_block += struct.pack("<I", ident_id) + utf16z(text)
	category_offset = identifier_offset + len(identifier_block)
	category_block = utf16z(CATEGORY_TEXT)
	entry_offset = category_offset + len(category_block)
	wave_offset = entry_offset + len(entries) * (8 + VOICE_COUNT * 8)
	wave_block = bytearray()
	sound_offsets = []
	for k, (key, phrase) in enumerate(entries):
		row = []
		for v in range(VOICE_COUNT):
			row.append(wave_offset + len(wave_block))
			wave_block += riff_wave(tone(200 + 30 * k + 9 * v))
		sound_offsets.append(row)
	entry_block = bytearray()
	for key, phrase in entries:
		entry_block += struct.pack("<I", key)
	for key, phrase in entries:
		entry_block += struct.pack("<I", category_offset)
	for k, (key, phrase) in enumerate(entries):
		for v in range(VOICE_COUNT):
			entry_block += struct.pack("<II", phrase_offsets[phrase], sound_offsets[k][v])
	assert entry_offset + len(entry_block) == wave_offset

	# The header fields GvpHandler reads and DoUpdateGvpFile writes. The file starts with the
	# "GVP " tag; the other bytes up to 39 and 92-95 are neither read nor written and stay zero.
	def put(offset, value):
		struct.pack_into("<I", header, offset, value)
	put(40, len(identifiers))
	put(44, len(identifier_block))
	put(48, identifier_offset)
	put(52, VOICE_COUNT)
	put(56, len(entries))
	put(60, len(entries) * (8 + VOICE_COUNT * 8))
	put(64, entry_offset)
	put(68, len(phrase_offsets))	# counted as the writer counts it, the empty phrase included
	put(72, len(phrase_block))
	put(76, phrase_offset)
	put(80, len(entries) * VOICE_COUNT)
	put(84, len(wave_block))
	put(88, wave_offset)
	put(96, voice_offset)

	header[0:4] = b"GVP "
	with open(path, "wb") as f:
		f.write(header)
		f.write(voice_block)
		f.write(phrase_block)
		f.write(identifier_block)
		f.write(category_block)
		f.write(entry_block)
		f.write(wave_block)


def write_text(path, lines):
	# Simulator files are Windows text files: CRLF line ends.
	with open(path, "wb") as f:
		for line in lines:
			f.write((line + "\r\n").encode("ascii"))


def make_aircraft(aircraft_dir):
	write_text(os.path.join(aircraft_dir, "Airlines.cfg"), AIRLINES_CFG)
	for folder, atc_type, atc_model, variations in AIRCRAFT:
		os.makedirs(os.path.join(aircraft_dir, folder), exist_ok=True)
		lines = ["[General]", "atc_type=" + atc_type, "atc_model=" + atc_model, ""]
		for n, keys in enumerate(variations):
			lines.append("[fltsim.%d]" % n)
			for key, value in keys:
				lines.append(key + "=" + value)
			lines.append("")
		write_text(os.path.join(aircraft_dir, folder, "aircraft.cfg"), lines)


def make_registry(registry_dir, fs_dir):
	# Mono keeps a key as a folder (lower-case names) with its values in values.xml. The value
	# ends in a backslash like a Windows folder value; MainForm.FSDirectory strips it.
	key_dir = os.path.join(registry_dir, "LocalMachine", "software", "microsoft",
		"microsoft games", "flight simulator", "9.0")
	os.makedirs(key_dir, exist_ok=True)
	with open(os.path.join(key_dir, "values.xml"), "w", encoding="utf-8", newline="\n") as f:
		f.write("<values>\n")
		f.write('  <value name="EXE Path" type="string">%s</value>\n' % escape(fs_dir + "\\"))
		f.write("</values>\n")


def main(argv):
	if len(argv) != 3:
		sys.stderr.write("usage: python3 make_simulator.py <fs-folder> <mono-registry-folder>\n")
		return 2
	fs_dir = os.path.abspath(argv[1])
	registry_dir = os.path.abspath(argv[2])
	os.makedirs(os.path.join(fs_dir, "SOUND"), exist_ok=True)
	os.makedirs(os.path.join(fs_dir, "Aircraft"), exist_ok=True)
	# The program names the folder both "SOUND" and "Sound" (MainForm.IncreasedSpeedGvpFileName).
	# Windows ignores the case; MONO_IOMAP=all in Mono 6 maps only the backslashes, so "Sound"
	# is a link to "SOUND".
	if not os.path.lexists(os.path.join(fs_dir, "Sound")):
		os.symlink("SOUND", os.path.join(fs_dir, "Sound"))
	make_gvp(os.path.join(fs_dir, "SOUND", GVP_NAME))
	make_aircraft(os.path.join(fs_dir, "Aircraft"))
	make_registry(registry_dir, fs_dir)
	return 0


if __name__ == "__main__":
	sys.exit(main(sys.argv))
