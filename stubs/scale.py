#!/usr/bin/env python3
"""Stand-in scale for VALTARA: a plain stand-in for the counter scale (a device), not a rebuild.

It opens a pseudo-terminal, links it at /dev/ttyS<port-1> (the name COMPort opens for a port
number on Unix) and answers the frames TramaBalanza builds (STX, function, subfunction, data, four
check characters, ETX) from a state of its own: the weight on the pan, zero and tare, the item,
sales and their grand total, parameters, authorization, clock, calibration and display text.

Standard input sets the pan: one weight in kg per line; "off" and "on" switch the scale off (it
answers nothing) and on again. It prints "ready" once the port is linked.

    python3 stubs/scale.py PORT [--password 0001234]
Run the library with LD_PRELOAD=stubs/serial_shim.so so that Mono can open the pseudo-terminal.
"""
import os
import pty
import random
import sys
import threading
import time
import tty

STX, ETX, ACK, BS, NAK, SYN = 0x02, 0x03, 0x06, 0x08, 0x15, 0x16
ACTION_SECONDS = 0.3
STABLE_SECONDS = 0.4
# Capacity index (parameter CapacityIndex) -> (capacity in kg, step in kg)
CAPACITIES = {0: (6, 0.002), 1: (15, 0.005), 2: (30, 0.01), 3: (15, 0.005), 4: (30, 0.01),
              5: (12, 0.002), 6: (30, 0.005), 7: (3, 0.001), 8: (6, 0.001), 9: (6, 0.002)}
# (number, precision flag) -> value as hex text
DEFAULT_PARAMETERS = {
    (1, 0): "02", (2, 0): "00", (3, 0): "00", (4, 0): "00", (5, 0): "01", (6, 0): "00",
    (7, 0): "00", (8, 0): "01", (9, 0): "00000000", (1, 1): "00", (2, 1): "02", (3, 1): "01",
    (4, 1): "00", (5, 1): "01", (6, 1): "01", (7, 1): "00", (8, 1): "00", (9, 1): "00",
    (10, 1): "00", (11, 1): "000000000000"}
DECIMAL_POINT, CLEAR_AFTER_SELL, MODE_SOLD, CAPACITY = (1, 0), (7, 0), (8, 0), (3, 1)

# The scale's own error codes (TypeScaleError 1-50) used here
UNSTABLE, TARE_AT_ZERO, TARE_REQUIRED, TARE_ZERO_WEIGHT, TARE_TOO_HIGH = 3, 2, 5, 6, 7
TOO_HEAVY_FOR_ZERO, CALIBRATION_TOO_SMALL, CALIBRATION_NOT_500 = 10, 11, 12
AUTHORIZATION_PRECONDITIONS, ZERO_PRECONDITIONS, SALE_PENDING = 16, 17, 21
WRONG_AMOUNT, BAD_ARGUMENT, NOT_IDENTIFIED, ZERO_WEIGHT = 25, 29, 30, 33
WRITE_WITHOUT_READ, BAD_PARAMETER_VALUE, IGNORED, WRONG_PARAMETER = 42, 43, 45, 39


def checksum(body):
    total = sum(b - 0x30 if b >= 0x30 else b for b in body) + len(body)
    return bytes(0x30 + ((total >> shift) & 0xF) for shift in (12, 8, 4, 0))


def frame(function, subfunction, data):
    body = function + subfunction + data
    return bytes([STX]) + body + checksum(body) + bytes([ETX])


class Scale:
    def __init__(self, password):
        self.lock = threading.RLock()
        self.on = True
        self.pan = 0.0
        self.changed = 0.0
        self.zero = 0.0
        self.tare, self.numeric_tare, self.fixed_tare = 0.0, False, False
        self.clear_item()
        self.continuous_text, self.second_line = False, False
        self.parameters = dict(DEFAULT_PARAMETERS)
        self.pending, self.read_parameter = {}, None
        self.password, self.random_key = password, None
        self.identified = self.authorized = False
        self.access_count, self.last_access = 0, ("0000000", time.localtime())
        self.high_resolution, self.high_resolution_next_reset = False, None
        self.clock_offset = 0.0
        self.calibration_weight = 6.0
        self.grand_total = 0
        self.sale_mode_until = 0.0
        self.action = None  # (end time, on_end, kind)
        self.action_failed = False
        self.last_error = 0

    # --- state -------------------------------------------------------------------------------
    def clear_item(self):
        self.price, self.negative, self.units, self.item_type, self.description = 0, False, 0, "0", ""

    def parameter(self, key):
        return int(self.parameters[key], 16)

    def capacity(self):
        return CAPACITIES.get(self.parameter(CAPACITY), (15, 0.005))

    def set_weight(self, kg):
        with self.lock:
            if kg != self.pan:
                self.pan, self.changed = kg, time.time()

    def stable(self):
        return time.time() - self.changed >= STABLE_SECONDS

    def gross(self):
        step = 0.001 if self.high_resolution else self.capacity()[1]
        return round(round((self.pan - self.zero) / step) * step, 3)

    def net(self):
        return round(self.gross() - self.tare, 3)

    def amount(self):
        """Import in the currency's smallest unit (DecimalPoint decimals)."""
        if self.item_type == "2":
            value = self.price * max(self.units, 1)
        else:
            value = round(self.price * self.net() * (10 if self.item_type == "1" else 1))
        return -value if self.negative else value

    def money(self, value):
        decimals = self.parameter(DECIMAL_POINT)
        return "%.*f" % (decimals, value / 10 ** decimals)

    def tick(self):
        """Ends the action in progress and the sale hold once their time is up."""
        now = time.time()
        if self.action and now >= self.action[0]:
            _, on_end, _ = self.action
            self.action = None
            error = on_end()
            self.action_failed = bool(error)
            if error:
                self.last_error = error
        if self.sale_mode_until and now >= self.sale_mode_until:
            self.sale_mode_until = 0.0
            if self.parameter(CLEAR_AFTER_SELL) == 1:
                self.clear_item()

    def start_action(self, kind, on_end):
        self.action_failed = False
        self.action = (time.time() + ACTION_SECONDS, on_end, kind)
        return SYN

    def flags(self):
        bits = {0: self.net() == 0, 1: self.stable(), 2: self.tare != 0 or self.numeric_tare,
                3: self.numeric_tare, 4: self.fixed_tare, 6: self.high_resolution,
                7: self.calibration_weight <= 0, 8: self.high_resolution_next_reset is True,
                9: self.item_type == "1", 10: self.item_type == "2", 11: self.description != "",
                12: self.price != 0, 15: self.second_line, 17: self.continuous_text,
                18: self.authorized, 19: True, 20: self.action is not None,
                22: self.action_failed, 25: self.sale_mode_until > 0, 26: self.last_error != 0}
        return sum(1 << bit for bit, on in bits.items() if on)

    def display(self):
        capacity = self.capacity()[0]
        if self.action and self.action[2] == "zero":
            weight = "-------"
        elif self.gross() > capacity:
            weight = "^^^^^^^"
        elif self.gross() < -0.02 * capacity:
            weight = "_______"
        else:
            weight = "%07.3f" % self.net()
        price = -self.price if self.negative else self.price
        return "1%X;%s(%07.3f);%02d;%s;%s;%s;" % (
            self.flags(), weight, self.tare, self.units, self.money(price), self.money(self.amount()),
            self.description[:16] or " " * 16)

    def now(self):
        return time.localtime(time.time() + self.clock_offset)

    # --- requests ----------------------------------------------------------------------------
    def answer(self, function, subfunction, data):
        """Returns the reply data: one of ACK, BS, NAK, SYN, or the text of a data reply."""
        with self.lock:
            self.tick()
            request = function + subfunction
            if request == "11":
                if data == "2":
                    error, self.last_error = self.last_error, 0
                    return "2;0;%02X" % error
                return self.display()
            if self.action:
                return SYN
            handler = getattr(self, "function_" + request.replace(":", "beep"), None)
            reply = handler(data) if handler else BS
            if reply == BS:
                self.last_error = IGNORED
            elif isinstance(reply, tuple):  # (NAK, code)
                reply, self.last_error = reply
            return reply

    def function_12(self, data):  # item, or "0": clear the display
        if data == "0":
            self.clear_item()
            return ACK
        if len(data) < 10 or not data[:9].isdigit() or data[9] not in "012":
            return NAK, BAD_ARGUMENT
        self.negative, self.price, self.units = data[0] == "1", int(data[1:7]), int(data[7:9])
        self.item_type, self.description = data[9], data[10:]
        return ACK

    def function_13(self, data):  # alphanumeric line
        mode, text = data[:1], data[1:]
        if mode == "2":
            self.continuous_text, self.second_line = False, False
            return "0"
        if mode not in "0134" or (mode == "0" and len(text) != 1):
            return NAK, BAD_ARGUMENT
        self.continuous_text, self.second_line = mode == "3", mode == "4"
        return ACK

    def function_14(self, data):  # sale
        if self.sale_mode_until:
            return NAK, SALE_PENDING
        if self.price == 0:
            return NAK, WRONG_AMOUNT
        if self.item_type != "2" and self.net() <= 0:
            return NAK, ZERO_WEIGHT
        if self.item_type != "2" and not self.stable():
            return NAK, UNSTABLE

        def registered():
            self.grand_total += self.amount()
            self.sale_mode_until = time.time() + 0.5 * self.parameter(MODE_SOLD) + 0.01
            return 0
        return self.start_action("sale", registered)

    def function_15(self, data):  # grand total
        return "%07d;" % self.grand_total

    def function_16(self, data):  # remove grand total
        self.grand_total = 0
        return ACK

    def function_30(self, data):  # authorization: "0"+id, "1"+key, "2" cancel
        if data[:1] == "0":
            self.access_count += 1
            self.last_access = (data[1:], self.now())
            self.identified = data[1:] == self.password
            self.random_key = "".join(random.choice("0123456789") for _ in range(3))
            return "1" + self.random_key if self.identified else "0"
        if data[:1] == "1":
            if not self.identified:
                return NAK, AUTHORIZATION_PRECONDITIONS
            self.authorized = True
            return ACK
        if data == "2":
            self.identified = self.authorized = False
            return ACK
        return NAK, BAD_ARGUMENT

    def function_31(self, data):  # calibration: "0" zero, "1"+grams weight
        if not self.authorized:
            return NAK, NOT_IDENTIFIED
        if data == "0":
            if abs(self.pan - self.zero) > 0.02 * self.capacity()[0]:
                return NAK, ZERO_PRECONDITIONS
            return self.start_action("calibration", lambda: self.set_zero() or 0)
        grams = int(data[1:]) if data[:1] == "1" and data[1:].isdigit() else -1
        if grams < 0:
            return NAK, BAD_ARGUMENT
        if grams < 500:
            return NAK, CALIBRATION_TOO_SMALL
        if grams % 500:
            return NAK, CALIBRATION_NOT_500
        if self.gross() <= 0:
            return NAK, ZERO_WEIGHT

        def calibrated():
            self.calibration_weight = grams / 1000.0
            return 0
        return self.start_action("calibration", calibrated)

    def set_zero(self):
        self.zero = self.pan

    def function_32(self, data):  # parameters, high resolution, calibration weight, memory
        mode, rest = data[:1], data[1:]
        if mode == "0":
            key = (int(rest[:2]), int(rest[2:3])) if rest[:3].isdigit() else None
            if key not in self.parameters:
                return NAK, WRONG_PARAMETER
            self.read_parameter = key
            value = self.pending.get(key, self.parameters[key])
            return "%02d;%d;0;%s;%d;%s;" % (key[0], key[1], "F" * len(value), len(value), value)
        if mode == "1":
            key, self.read_parameter = self.read_parameter, None
            if key is None:
                return NAK, WRITE_WITHOUT_READ
            if key[1] == 1 and not self.authorized:
                return NAK, NOT_IDENTIFIED
            if len(rest) != len(self.parameters[key]) or any(c not in "0123456789ABCDEF" for c in rest):
                return NAK, BAD_PARAMETER_VALUE
            self.pending[key] = rest
            return ACK
        if data in ("20", "21"):
            if data == "21":
                self.parameters.update(self.pending)
            self.pending = {}
            self.identified = self.authorized = False
            self.clear_item()
            return ACK
        if mode == "3" and rest in ("0", "1", "2", "3"):
            if rest in ("2", "3"):
                self.high_resolution, self.high_resolution_next_reset = rest == "3", None
            else:
                self.high_resolution_next_reset = rest == "1"
            return ACK
        if mode == "5" and len(rest) == 7 and rest.isdigit():  # removes the temporary calibration
            self.calibration_weight = 0.0
            return ACK
        if data == "6":
            return "W:%.3f;" % self.calibration_weight
        if mode == "7" and rest in ("G", "P", "K", "Z"):
            if rest in ("G", "K"):
                self.clear_item()
            if rest in ("P", "G", "K"):
                self.zero, self.tare, self.numeric_tare, self.fixed_tare = 0.0, 0.0, False, False
            if rest == "K":
                self.parameters, self.pending = dict(DEFAULT_PARAMETERS), {}
            return ACK
        return NAK, BAD_ARGUMENT

    def function_40(self, data):  # zero
        if self.tare or self.numeric_tare:
            return NAK, TARE_AT_ZERO
        if abs(self.pan - self.zero) > 0.02 * self.capacity()[0]:
            return NAK, TOO_HEAVY_FOR_ZERO

        def zeroed():
            if not self.stable():
                return UNSTABLE
            self.set_zero()
            return 0
        return self.start_action("zero", zeroed)

    def function_41(self, data):  # tare: kind(2) fixed(2) grams(5)
        if len(data) != 9 or not data.isdigit():
            return NAK, BAD_ARGUMENT
        kind, fixed, grams = data[:2], data[2:4] == "01", int(data[4:])
        if kind == "05":
            if not (self.tare or self.numeric_tare):
                return NAK, TARE_REQUIRED
            self.tare, self.numeric_tare, self.fixed_tare = 0.0, False, False
            return ACK
        if kind == "03":
            if not self.tare:
                return NAK, TARE_REQUIRED
            self.fixed_tare = not self.fixed_tare
            return ACK
        if kind == "02":
            if grams / 1000.0 > self.capacity()[0] / 2:
                return NAK, TARE_TOO_HIGH
            self.tare, self.numeric_tare, self.fixed_tare = grams / 1000.0, True, fixed
            return ACK
        if kind == "01":
            if self.gross() <= 0:
                return NAK, TARE_ZERO_WEIGHT
            if not self.stable():
                return NAK, UNSTABLE
            self.tare, self.numeric_tare, self.fixed_tare = self.gross(), False, fixed
            return ACK
        return NAK, BAD_ARGUMENT

    def function_50(self, data):  # clear the display after a refused function
        return ACK

    def function_51(self, data):  # reset: "1" soft, "2" hardware
        if data not in ("1", "2"):
            return NAK, BAD_ARGUMENT
        self.clear_item()
        self.continuous_text, self.second_line = False, False
        self.identified = self.authorized = False
        self.pending, self.read_parameter = {}, None
        if self.high_resolution_next_reset is not None:
            self.high_resolution, self.high_resolution_next_reset = self.high_resolution_next_reset, None
        return ACK

    def function_54(self, data):  # firmware
        return 'V1.05"COUNTER SCALE"15/MAR/2021@09:30:00;'

    def function_55(self, data):  # access info
        password, when = self.last_access
        return "%s;%d;%s;%s" % (password, self.access_count, time.strftime("%d/%m/%y", when),
                                time.strftime("%H:%M:%S", when))

    def set_clock(self, fields, date):
        if len(fields) != 6 or not fields.isdigit():
            return NAK, BAD_ARGUMENT
        try:
            a, b, c = int(fields[0:2]), int(fields[2:4]), int(fields[4:6])
            now = self.now()
            if date:
                target = (2000 + c, b, a, now.tm_hour, now.tm_min, now.tm_sec)
            else:
                target = (now.tm_year, now.tm_mon, now.tm_mday, a, b, c)
            self.clock_offset = time.mktime(target + (0, 0, -1)) - time.time()
            return ACK
        except (ValueError, OverflowError):
            return NAK, BAD_ARGUMENT

    def function_56(self, data):  # date ddmmyy
        return self.set_clock(data, True)

    def function_57(self, data):  # time hhmmss
        return self.set_clock(data, False)

    def function_58(self, data):  # clock
        return time.strftime(";%d/%m/%y_%H:%M:%S;", self.now())

    def function_59(self, data):  # cash drawer
        return ACK

    def function_5beep(self, data):  # beep
        return ACK if data in ("0", "1", "2", "3", "4", "5") else (NAK, BAD_ARGUMENT)


def serve(scale, master):
    buffer = b""
    while True:
        try:
            chunk = os.read(master, 256)
        except OSError:
            time.sleep(0.05)
            continue
        buffer += chunk
        while True:
            start = buffer.find(bytes([STX]))
            if start < 0:
                buffer = b""
                break
            end = buffer.find(bytes([ETX]), start + 1)
            if end < 0:
                buffer = buffer[start:]
                break
            request, buffer = buffer[start:end + 1], buffer[end + 1:]
            body = request[1:-5]
            if len(body) < 2 or checksum(body) != request[-5:-1] or not scale.on:
                continue  # a frame with a bad check, or a scale that is off, gets no answer
            function, subfunction = chr(body[0]), chr(body[1])
            reply = scale.answer(function, subfunction, body[2:].decode("ascii", "replace"))
            data = bytes([reply]) if isinstance(reply, int) else reply.encode("ascii", "replace")
            os.write(master, frame(body[0:1], body[1:2], data))


def main():
    args = sys.argv[1:]
    if not args or not args[0].isdigit():
        sys.exit(__doc__)
    password = args[args.index("--password") + 1] if "--password" in args else "0001234"
    link = "/dev/ttyS%d" % (int(args[0]) - 1)
    if os.path.exists(link) and not os.path.islink(link):
        sys.exit("%s is a real port: use another port number" % link)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.islink(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    scale = Scale(password)
    threading.Thread(target=serve, args=(scale, master), daemon=True).start()
    print("ready", flush=True)
    try:
        for line in sys.stdin:
            line = line.strip()
            if line in ("off", "on"):
                scale.on = line == "on"
            elif line:
                try:
                    scale.set_weight(float(line))
                except ValueError:
                    print("a weight in kg, 'off' or 'on'", flush=True)
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
